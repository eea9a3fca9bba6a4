namespace Cal.CalIO
{
    // Base of the commands that run against a context's meter, source and display (wrapped in a ContextIOCommand).
    public abstract class CalContextCommand
    {
        // Applied to the context's options before the command runs.
        public OptionsUpdater OptionsUpdater { get; set; }

        // Runs the command; long commands check context.IOCancled between steps.
        protected internal abstract void Execute(CalContext context);

        internal void Run(CalContext context)
        {
            if (OptionsUpdater != null && context.Options != null)
            {
                OptionsUpdater(context.Options);
            }
            Execute(context);
        }
    }
}

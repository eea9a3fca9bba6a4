namespace Cal.CalIO
{
    // Base of the commands that change what the context's source shows.
    public abstract class PatternSourceCommand : CalContextCommand
    {
        protected PatternSourceCommand(PatternShowTypes showType)
        {
            ShowType = showType;
        }

        public PatternShowTypes ShowType { get; private set; }
    }
}

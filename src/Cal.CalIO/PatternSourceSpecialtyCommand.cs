namespace Cal.CalIO
{
    // Shows one of the source's specialty patterns (or a CCRA_/user pattern by command).
    public class PatternSourceSpecialtyCommand : PatternSourceCommand
    {
        public PatternSourceSpecialtyCommand(string command, string key, string shortName, PatternShowTypes showType)
            : base(showType)
        {
            Pattern = new SpecialtyPattern(key, command, shortName);
        }

        public SpecialtyPattern Pattern { get; private set; }

        protected internal override void Execute(CalContext context)
        {
            IOSteps.Show(context, Pattern, ShowType);
        }
    }
}

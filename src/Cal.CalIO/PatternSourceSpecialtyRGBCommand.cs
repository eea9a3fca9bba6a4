namespace Cal.CalIO
{
    // Shows an RGB pattern given in code values (not tied to a data set point).
    public class PatternSourceSpecialtyRGBCommand : PatternSourceCommand
    {
        public PatternSourceSpecialtyRGBCommand(RGB_SourcePattern pattern, PatternShowTypes showType)
            : base(showType)
        {
            Pattern = pattern;
        }

        public RGB_SourcePattern Pattern { get; private set; }

        protected internal override void Execute(CalContext context)
        {
            IOSteps.Show(context, Pattern, ShowType);
        }
    }
}

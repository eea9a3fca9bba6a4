namespace CalMAN_Workflow
{
    /// <summary>
    /// A pass/fail statement that switches a child window's feature on or off (for example a button's or a data
    /// field's enable condition), with the title given by the window.
    /// </summary>
    public class GenericBoolLogicProperty : BoolLogicProperty
    {
        const string GENERIC_LOGIC_KEY = "GenericLogicStatement";

        public GenericBoolLogicProperty(ChildWindowBaseVM parentContext, ChildWindowSaved restoreData, string title)
            : base(parentContext, restoreData)
        {
            PropertyTitle = title;
        }

        protected override string GetPropSaveKey()
        {
            return GENERIC_LOGIC_KEY;
        }

        protected override string GetDefaultTitle()
        {
            return CalAppPlatform.Localizer.LOC("ENABLED_CONDITION");
        }
    }
}

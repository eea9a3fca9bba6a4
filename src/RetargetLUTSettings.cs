namespace CalMAN_Workflow
{
    /// <summary>
    /// The settings the LUT retarget window edits (UI_Provider.NewLutRetargetWindow). Nothing in the program opens that
    /// window yet, so no setting is read from it.
    /// </summary>
    public class RetargetLUTSettings
    {
    }
}

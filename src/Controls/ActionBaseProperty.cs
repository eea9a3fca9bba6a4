namespace CalMAN_Workflow.Controls
{
    /// <summary>
    /// Base of the properties that hold action strings (pre, logic and post actions); ACTION_KEY is the
    /// common part of their save keys.
    /// </summary>
    public abstract class ActionBaseProperty : PropertiesControlVM
    {
        public const string ACTION_KEY = "ACTION";

        /// <summary>
        /// Localized name of the kind of action (entry, exit, button) shown in the editor.
        /// </summary>
        public abstract string ActionTypeName { get; }
    }
}

namespace CalMAN_Workflow
{
    /// <summary>
    /// Groups app actions that are cancelled together.
    /// </summary>
    public class AppActionContainer
    {
        /// <summary>
        /// Once true, ExecuteCommand skips every later action sharing this container.
        /// </summary>
        public bool IsCancled
        {
            get;
            set;
        }
    }
}

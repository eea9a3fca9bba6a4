namespace CalAppPlatform
{
    // The user-interface services the application context hands to its callers.
    public class AppUIProvider
    {
        private readonly IUserInteraction userInteraction = new LoggedUserInteraction();

        public IUserInteraction UI_UserInteraction { get { return userInteraction; } }

        // Goes through UI_IUserInteraction, so messages are logged and only shown when a window is up.
        private class LoggedUserInteraction : IUserInteraction
        {
            public void ShowUserMessage(string message, string caption, System.Windows.Forms.MessageBoxIcon icon)
            {
                UI_IUserInteraction.ShowUserMessage(message, caption, icon);
            }

            public System.Windows.Forms.DialogResult GetUserResponse(string message, string caption,
                System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
            {
                return UI_IUserInteraction.GetUserResponse(message, caption, buttons, icon);
            }
        }
    }
}

/*
 * Opens help through the RoboHelp CSH API. The constructor reads the help URL and the topic-file
 * path from the loader's XML nodes and parses the topic list from that file.
 */
using System.Windows;
using RoboHelpAPI;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    public class Cal_Help
    {
        private string helpURL;
        private CSH_API Help;
        public HelpTopic[] HelpTopics { get; private set; }
        public Cal_Help(ILoaderPaths loaderFileInfo)
        {
            helpURL = loaderFileInfo.AllXmlNodes["HelpURL"];
            Help = new CSH_API();
            HelpTopics = HelpTopic.GetHelpTopics(loaderFileInfo.AllXmlNodes["HelpTopicFile"]);
        }

        public void OpenHelp()
        {
            // OpenHelp and OpenHelpTopic use the same help URL. They differ only in the command
            // value passed and in whether a topic id is sent.
            Help.RH_ShowWinHelp(null, this.helpURL, 2, 0);
        }
        public void OpenHelpTopic(int topicID)
        {
            Help.RH_ShowWinHelp(null, this.helpURL, 1, topicID);
        }
    }

} 

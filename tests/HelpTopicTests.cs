using System.IO;
using System.Linq;
using CalMAN_Workflow;
using Xunit;

namespace CalMAN.Tests
{
    public class HelpTopicTests
    {
        [Fact]
        public void GetHelpTopics_ReadsDefineLinesAndSkipsOthers()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "#define Grayscale_Tracking\t1010", "// comment", "#define Broken\tabc", "#define CIE_Chart\t1020" });
            HelpTopic[] topics = HelpTopic.GetHelpTopics(file);
            File.Delete(file);
            Assert.Equal(new[] { "Grayscale Tracking - 1010", "CIE Chart - 1020" }, topics.Select(t => t.ToString()).ToArray());
            Assert.Empty(HelpTopic.GetHelpTopics(file));
        }
    }
}

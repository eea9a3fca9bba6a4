using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace CalAppPlatform
{
    // The program's own configuration (what ships beside CalMAN.exe): loader settings and where the configuration files are.
    public interface ILoaderPaths
    {
        IReadOnlyDictionary<string, string> AllXmlNodes { get; }
        string DisplaysXmlPath { get; }
    }

    // Reads "Config/Loader.xml" beside the program (<Loader><Name>value</Name>...</Loader>); names it lacks keep their defaults.
    public class LoaderFileInfo : ILoaderPaths
    {
        public LoaderFileInfo(string programFolder)
        {
            ConfigFolder = Path.Combine(programFolder, "Config");
            var nodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "HelpURL", Path.Combine(programFolder, "Help", "index.htm") },
                { "HelpTopicFile", Path.Combine(programFolder, "Help", "HelpTopics.h") },
                { "TelemetryEndpoint", "" },
                { "UploadEndpoint", "" },
                { "ShortLinkEndpoint", "" },
            };
            var loaderFile = Path.Combine(ConfigFolder, "Loader.xml");
            if (File.Exists(loaderFile))
            {
                foreach (var element in XDocument.Load(loaderFile).Root.Elements())
                    nodes[element.Name.LocalName] = element.Value.Trim();
            }
            AllXmlNodes = nodes;
        }

        public string ConfigFolder { get; private set; }

        public IReadOnlyDictionary<string, string> AllXmlNodes { get; private set; }

        // The displays configuration; the CGT patch-set CSV files sit beside it.
        public string DisplaysXmlPath { get { return Path.Combine(ConfigFolder, "Displays.xml"); } }
    }
}

/*
 * XML-mapped definitions: a chart style paired with its display text, and chart property entries
 * holding an icon, display text, saved default window data and a help document reference.
 * ReadInXML loads a list of the property entries from a file through XmlSerializer. The property
 * entries can also raise PropertyChanged for bound views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Cal.CalIO;
using CalAppPlatform;
using CalBinding;
using CalDB = Cal.CalDB;

#pragma warning disable 282

namespace CalMAN_Workflow
{
    public class ChartStyleDefinition  
    {
        [XmlAttribute("ChartStyle")]
        public ChartStyle chartstyle;
        [XmlAttribute("EngUS")]
        public string engus;
        /// <summary>
        /// A list or combo box bound to these objects shows the EngUS attribute text, or null when
        /// the attribute is absent.
        /// </summary>
        public override string ToString()
        {
            return this.engus;
        }
    }

    // This is the definition that describes the information displayed in the chart creation page

    public class ChartPropertiesDefinition : INotifyPropertyChanged
    {
        [XmlAttribute("IconImage")]
        public string iconimage { get; set; }
        [XmlAttribute("EngUS")]
        public string engus { get; set; }
        [XmlElement("Defaults")]
        public ChildWindowSaved defaults { get; set; }
        [XmlAttribute("HelpDoc")]
        public string helpdoc { get; set; }

        /// <summary>
        /// The file's root element must match what XmlSerializer expects for a List of these
        /// definitions. Any deserialization failure is rethrown with the file path as the message
        /// and the original error as the inner exception. Opening the file happens outside the try,
        /// so an error from StreamReader, such as a missing file, is not wrapped.
        /// </summary>
        public static List<ChartPropertiesDefinition> ReadInXML(string file)
        {
            List<ChartPropertiesDefinition> myDefs = null;

            using (TextReader reader = new StreamReader(file))
            {
                XmlSerializer x = new XmlSerializer(typeof(List<ChartPropertiesDefinition>));
                try
                {
                    myDefs = (List<ChartPropertiesDefinition>)x.Deserialize(reader);
                }
                catch (Exception e)
                {
                    throw new Exception(file, e);
                }
            }

            return myDefs;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// PropertyChanged is raised with the given name only when a handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
    #pragma warning restore 282
}

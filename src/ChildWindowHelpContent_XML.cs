using System;
using System.Linq;
using System.Xml.Serialization;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    public class ChildWindowHelpContent_XML
    {
        #region Public properties
        /// <summary>
        /// Fallback position among the SubTypeHelp entries when none matches the requested subtype.
        /// </summary>
        [XmlAttribute]
        public int DefaultIndex;

        /// <summary>
        /// The window type this help applies to; the deserialize code sets it from ItemType_XML.
        /// </summary>
        [XmlIgnore]
        public ChildWindowTypes ItemType { get; set; }

        /// <summary>
        /// This is the serializable version of ItemType, it can be ignored within the program, the deserialize code will set the correct ItemType to match.
        /// </summary>
        /// <value>The XML.</value>
        [XmlAttribute("WindowType")]
        public string ItemType_XML
        {
            get { return this.ItemType.ToString(); }
            // An unparsable or missing WindowType leaves ItemType at its default value. Such
            // entries then share the cache key of that default window type.
            set
            {
                try
                {

                    ChildWindowTypes result = (ChildWindowTypes)System.Enum.Parse(typeof(ChildWindowTypes), value);
                    this.ItemType = result;
                }
                catch { }
            }
        }

        /// <summary>
        /// Items appear as repeated SubTypeHelp elements with no wrapping element.
        /// </summary>
        [XmlElement]
        public ChildWindowHelpElement_XML[] SubTypeHelp = new ChildWindowHelpElement_XML[0];
        #endregion


    }


    public class ChildWindowHelpElement_XML : HelpContent_ElementBase_XML
    {
        /// <summary>
        /// This is the serializable version of SubType member, it can be ignored within the program, the deserialize code will set the correct SubType to match.
        /// </summary>
        /// <value>The XML.</value>
        [XmlAttribute("SubType")]
        public string SubType_XML
        {
            get { return this.SubType.ToString(); }
            set
            {
                ChartSubType tmp;
                // Unlike the other enum setters, this one parses without an exception. A failed
                // parse keeps SubType unchanged, which is default(ChartSubType) for a new object.
                if (AppUtility.EnumTryParse<ChartSubType>(value, out tmp))
                {
                    this.SubType = tmp;
                }
            }
        } 
        /// <summary>
        /// This is the chart sub type to which this help data pertains
        /// </summary>
        [XmlIgnore]
        public ChartSubType SubType { get; set;}

    }
}

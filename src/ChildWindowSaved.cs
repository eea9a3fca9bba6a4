/*
 * Defines the XML-serializable record of a child window: its position, size, type and named string
 * properties, plus recursive child records and nested properties. Extension methods look up and
 * add properties by name in such lists, and AddNode refuses duplicate names.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    [Serializable]
    public class ChildWindowSaved : ICloneable
    {
        [XmlAttribute]
        public double Left = 0;
        [XmlAttribute]
        public double Top = 0;
        [XmlAttribute]
        public double Height = 0;
        [XmlAttribute]
        public double Width = 0;
        [XmlAttribute]
        public int ZIndex = 0;
        /// <summary>
        /// Runtime-only values; XmlIgnore keeps IsInternationalized and cw out of the saved XML.
        /// </summary>
        [XmlIgnore]
        public bool IsInternationalized = false;
        [XmlAttribute]
        public int Version;

        [XmlAttribute]
        public ChildWindowTypes ItemType;

        [XmlElement]
        public List<ChildWindowSavedProperty> Properties = new List<ChildWindowSavedProperty>();

        [XmlElement]
        public List<ChildWindowSaved> Children;

        [XmlIgnore]
        public ChildWindow cw;

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the same Properties and Children lists
        /// and the same cw reference. A property added through one object is therefore seen by the
        /// other.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone() as ChildWindowSaved;
        }
    }

    [Serializable]
    public class ChildWindowSavedProperty
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Value;

        [XmlElement]
        public List<ChildWindowSavedProperty> NestedProperties = new List<ChildWindowSavedProperty>();

        public ChildWindowSavedProperty()
        {
        }

        public ChildWindowSavedProperty( string name, string value )
        {
            this.Name = name;
            this.Value = value;
        }

        /// <summary>
        /// Example: Name "A" and Value "1" with two nested properties give 'A' = '1' - Nested Count
        /// = 2.
        /// </summary>
        public override string ToString()
        {
            string nestedCountMsg;
            if ( NestedProperties != null )
                nestedCountMsg = "Nested Count = " + NestedProperties.Count.ToString();
            else
                nestedCountMsg = "Nested is Null";

            return $"'{Name}' = '{Value}' - {nestedCountMsg}";
        }
    }

    public static partial class ExtensionMethods
    {
        /// <summary>
        /// List.Find returns the first property whose name matches exactly (case-sensitive), or
        /// null when none does.
        /// </summary>
        public static ChildWindowSavedProperty FindNode( this List<ChildWindowSavedProperty> nodeList, string nodeName )
        {
            return nodeList.Find( ChildWindowSavedProperty => ChildWindowSavedProperty.Name == nodeName );
        }
        public static bool TryFindNode( this List<ChildWindowSavedProperty> nodeList, string nodeName, out ChildWindowSavedProperty node )
        {
            node = nodeList.Find( ChildWindowSavedProperty => ChildWindowSavedProperty.Name == nodeName );
            return ( node != null );
        }

        /// <summary>
        /// Adds a new property only when no property with that name exists. A duplicate name throws
        /// ArgumentException and leaves the list unchanged.
        /// </summary>
        public static ChildWindowSavedProperty AddNode( this List<ChildWindowSavedProperty> nodeList, string nodeName, string nodeValue )
        {
            if ( FindNode( nodeList, nodeName ) == null )
            {
                ChildWindowSavedProperty cws = new ChildWindowSavedProperty( nodeName, nodeValue );
                nodeList.Add( cws );
                return cws;
            }
            else
                throw new ArgumentException( nodeName + " Already exists in thhe ChildWindowSavedProperty" );
        }
    }
}

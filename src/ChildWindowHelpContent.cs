/*
 * Supplies help for a child window type and chart subtype pair, building one instance per pair and
 * caching it in a static dictionary. Each instance turns the XML subtype entries into help
 * elements and picks an active one. It chooses the element whose subtype matches, or else the
 * element at the default index, and raises change notifications when the choice changes. Its
 * content type and bytes are read straight from that active element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class ChildWindowHelpContent : IHelpContent
    {

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region Static Methods

        static object locker = new object();
        static Dictionary<string, ChildWindowHelpContent> LoadedHelpFiles = new Dictionary<string, ChildWindowHelpContent>();
        public static ChildWindowHelpContent GetChildHelp(ChildWindowHelpContent_XML xmlData, ChartSubType subType)
        {

            // The key joins the two enum names with an underscore. The first XML data passed for a
            // given pair is the one that gets cached, and later calls with other data for the same
            // pair get that cached instance.
            string combinedKey =  xmlData.ItemType.ToString() + "_" + subType.ToString();
            if (!LoadedHelpFiles.ContainsKey(combinedKey))
            {
                lock (locker)
                {
                    // The key is checked again inside the lock, so two callers that both missed
                    // the first check still add only one instance per key.
                    if (!LoadedHelpFiles.ContainsKey(combinedKey))
                    {
                        LoadedHelpFiles.Add(combinedKey, new ChildWindowHelpContent(xmlData, subType));
                    }
                }
            }
            return LoadedHelpFiles[combinedKey];
        }
        #endregion

        private List<ChildWindowHelpElement> AvailableHelpElements = new List<ChildWindowHelpElement>();
        private ChildWindowHelpElement ActiveHelpElement;
        private int DefaultIndex;

        private ChartSubType chartSubType;
        #region Constructors

        private ChildWindowHelpContent(ChildWindowHelpContent_XML xmlData, ChartSubType subType)
        {
            this.chartSubType = subType;
            this.DefaultIndex = xmlData.DefaultIndex;
            if (xmlData.SubTypeHelp != null)
            {
                foreach (var subHelpElement in xmlData.SubTypeHelp)
                {
                    this.AvailableHelpElements.Add(new ChildWindowHelpElement(subHelpElement));
                }
            }
            // Ensures at least one element exists, so the default-index lookup in
            // ResetActiveElement always has something to return.
            if (this.AvailableHelpElements.Count == 0)
            {
                this.AvailableHelpElements.Add(new ChildWindowHelpElement());
            }

            // Resets an out-of-range default to 0. For example, DefaultIndex 3 with two elements
            // becomes 0.
            if (this.DefaultIndex >= this.AvailableHelpElements.Count) { this.DefaultIndex = 0; }

            ResetActiveElement();
        }

        void subTypeProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
            if (e.PropertyName == "SelectedSubType")
            { 
                ResetActiveElement();
            }
        }

        void ResetActiveElement()
        {
            var oldHelpElement = this.ActiveHelpElement;
            // A subtype-specific element takes priority, and the default index is used only when
            // no element's SubType equals the stored chart subtype.
            var requestedHelpElement = this.AvailableHelpElements.FirstOrDefault(c => (c.SubType == this.chartSubType));
            if (requestedHelpElement != null)
            {
                this.ActiveHelpElement = requestedHelpElement;
            }
            else
            {
                this.ActiveHelpElement = this.AvailableHelpElements[this.DefaultIndex];
            }

            // On the first call the old element is null, so the events fire, although no handler
            // can be attached yet during construction.
            if (oldHelpElement != this.ActiveHelpElement)
            {
                this.OnPropertyChanged("ContentType");
                this.OnPropertyChanged("Stringcontent");
                this.OnPropertyChanged("RTF_File");
                this.OnPropertyChanged("FlowDoc_File");
            } 
        }


        #endregion

        #region Public Properties
        /// <summary>
        /// Valid whenever an instance exists, because the constructor always sets an active
        /// element.
        /// </summary>
        public HelpContentType ContentType
        {
            get
            {
                return this.ActiveHelpElement.ContentType;
            }
        }

        public byte[] RTF_File
        {
            get { return this.ActiveHelpElement.RTF_File; }
            set
            {
            }
        }

        #endregion
        #region PropertyChanged
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        #region Serializers
        /// <summary>
        /// For now this method will return null, since the app will not be saving custom help info.  Possibly more general support could be added later if needed
        /// </summary>
        /// <returns></returns>
        public HelpContent_ElementBase_XML GetHelpSaveData()
        {
            return null;
        }
        #endregion

    
    }
}

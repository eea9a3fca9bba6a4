/*
 * Holds a rich-text document as raw RTF bytes for a text area window and stores it in the saved
 * window data as Base64, with an optional document ID. Restoring reads the Base64 bytes first.
 * When an ID is present and no bytes were restored, it asks the parent Workflow for a localized
 * string with that ID and decodes that string as Base64. An edit-mode checkbox is enabled through
 * the workflow's design mode and cleared when the window is deactivated.
 */
namespace CalMAN_Workflow
{
    using System;

    using System.Windows;
    using System.Windows.Controls;
    using CalBinding;
    using Cal.CalIO;
    using System.Windows.Markup;

    public class TextWindow : ChildWindow
    {
        /// <summary>
        /// The edit-mode checkbox, which the constructor adds to CheckBoxProps and binds to the
        /// workflow's design mode.
        /// </summary>
        public CheckBoxProperty EditModeProp
        {
            get
            {
                return _EditModeProp;
            }
        }
        private CheckBoxProperty _EditModeProp = new CheckBoxProperty(CheckBoxTypes.TEXT_EDITMODE);

        public TextWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base(newContext, ChildWindowTypes.TEXTAREA, parent, restoreData, new ChartSubType[] { ChartSubType.NA }, new RunType[] { RunType.NA })
        {
            // The box can be enabled only while ParentWorkflow.DesignMode.EffectiveCheck on the
            // context is true.
            this.EditModeProp.SetBinding(CheckBoxProperty.IsBoxEnabledProperty, new CalBinding.Binding("ParentWorkflow.DesignMode.EffectiveCheck") { Source = newContext });
            this.CheckBoxProps.CheckBoxes.Add(this.EditModeProp);

            // Loads the RTF document after the base constructor has finished with the same saved
            // data.
            this.RestoreData(restoreData);
        }

        /// <summary>
        /// Starts as an empty array, so the length check in RestoreData and the Base64 encoding in
        /// GetXMLData work before any document is loaded.
        /// </summary>
        private byte[] _RTF_File = new byte[0];
        public byte[] RTF_File
        {
            get
            {
                return this._RTF_File;
            }
            set
            {
                // This compares array references, so assigning a new array with the same content
                // still raises RTF_File.
                if(value != this._RTF_File)
                {
                    this._RTF_File = value;
                    this.OnPropertyChanged("RTF_File");
                }
            }
        }

        /// <summary>
        /// Null until RestoreData finds an RTF_DOCUMENT_ID_KEY entry; GetXMLData writes the ID back
        /// only when it is non-empty.
        /// </summary>
        public string RTF_File_ID { get; set; } = null;

        public const string RTF_DOCUMENT_BASE64_KEY = "RTF_Document_64";
        public const string RTF_DOCUMENT_ID_KEY = "RTF_Document_ID";

        /// <summary>
        /// The base restores the shared window state first, then RestoreData reloads the document
        /// fields from the same saved data.
        /// </summary>
        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
            this.RestoreData(restoreData);
        }

        /// <summary>
        /// Sets InRestore while the document fields are loaded and clears it afterwards. A Base64
        /// document that is present takes priority over the localized lookup by ID. For example,
        /// saved data with an ID and an empty Base64 entry leaves RTF_File empty, so the document
        /// comes from Workflow.GetLocalizedString.
        /// </summary>
        private void RestoreData(ChildWindowSaved restoreData)
        {
            this.InRestore = true;
            if (restoreData != null)
            {
                ChildWindowSavedProperty prop;
                if (restoreData.Properties.TryFindNode(RTF_DOCUMENT_BASE64_KEY, out prop))
                {
                    // Convert.FromBase64String throws a FormatException when the stored text is
                    // not valid Base64.
                    this.RTF_File = System.Convert.FromBase64String(prop.Value);
                }
                if (restoreData.Properties.TryFindNode(RTF_DOCUMENT_ID_KEY, out prop))
                {
                    this.RTF_File_ID = prop != null ? prop.Value : null;
                    if (!String.IsNullOrEmpty(this.RTF_File_ID))
                    {
                        // The localized lookup runs only when no Base64 bytes were restored.
                        if (this.RTF_File.Length == 0)
                        {
                            // The type check is exact, so a context of a type derived from
                            // ChildWindowBaseVM skips the lookup.
                            if (this.childWindowContext.GetType() == typeof(ChildWindowBaseVM))
                            {
                                Workflow workFlow = this.childWindowContext.ParentWorkflow as Workflow;
                                if (workFlow != null)
                                {
                                    // The localized string is itself treated as Base64 RTF;
                                    // IsInReport is passed along to the lookup.
                                    this.RTF_File = System.Convert.FromBase64String(workFlow.GetLocalizedString(this.RTF_File_ID, this.IsInReport));
                                }
                            }
                        }
                    }
                }
            }
            this.InRestore = false;
        }

        /// <summary>
        /// Removes dashes, then converts each pair of hex digits into one byte. For example,
        /// "0A-FF" becomes "0AFF", which gives {0x0A, 0xFF}. Any exception is swallowed. The array
        /// is created before the loop, so an odd length such as "ABC" returns {0xAB}, because the
        /// exception comes at the last single digit. A null input fails before the array is created
        /// and returns null.
        /// </summary>
        public byte[] StringToByteArray(String hex)
        {
            byte[] arr = null;
            try
            {
                hex = hex.Replace("-", ""); // make sure there are no "-"
                int NumberChars = hex.Length;
                arr = new byte[NumberChars / 2];
                for (int i = 0; i < NumberChars; i += 2)
                    arr[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            catch
            {

            }
            return arr;
        }

        /// <summary>
        /// Adds the document to the base save data. The ID is written only when it is non-empty,
        /// while the Base64 document is always written, even when it is empty.
        /// </summary>
        public override ChildWindowSaved GetXMLData()
        {
            ChildWindowSaved saveData = base.GetXMLData();

            string base64 = System.Convert.ToBase64String(this.RTF_File);
            if (!String.IsNullOrEmpty(this.RTF_File_ID))
            {
                saveData.Properties.AddNode(RTF_DOCUMENT_ID_KEY, this.RTF_File_ID);
            }
            saveData.Properties.AddNode(RTF_DOCUMENT_BASE64_KEY, base64);

            return saveData;
        }

        /// <summary>
        /// Clears the edit-mode request, so a deactivated window does not stay in edit mode.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            this.EditModeProp.IsRequested = false;
        }
    }
}

/*
 * Turns one XML help element into a byte payload. String content becomes UTF-16 bytes, RTF content
 * is loaded from a file or from base64 data, and FlowDoc or unknown types leave the payload empty.
 * The constructor then sets ContentType to RTF whatever the input type was, so that
 * GetHelpSaveData can write the bytes back as base64 RTF. RTF_File and IsReadOnly raise
 * PropertyChanged only when their value actually changes.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Policy;

namespace CalMAN_Workflow
{
    public abstract class HelpContentBase : IHelpContent
    {
        #region constrauctors

        private byte[] _RTF_File = new byte[0];
        /// <summary>
        /// Content starts out read-only until a caller sets this to false.
        /// </summary>
        private bool _IsReadOnly = true;
        public HelpContentBase(HelpContent_ElementBase_XML xmlData)
        {
            switch (xmlData.ContentType)
            {
                case HelpContentType.String:
                    #region String            

                    if (!string.IsNullOrEmpty(xmlData.StringContent))
                    {
                        // Encoding.Unicode is UTF-16 little-endian, so "Hi" becomes 4 bytes. A
                        // null or empty string leaves the empty array in place.
                        RTF_File = System.Text.Encoding.Unicode.GetBytes(xmlData.StringContent);
                    }
                    #endregion
                    break;
                case HelpContentType.RTF:
                    #region RTF            
                    // Unlike the string branch, this assignment runs even when nothing is loaded,
                    // storing a new empty array.
                    RTF_File = LoadFromRTF(xmlData);
                    #endregion
                    break;
                case HelpContentType.FlowDoc:
                    break;
                default:
                    break;
            }
            this.ContentType = HelpContentType.RTF;
        }

        private static byte[] LoadFromRTF(HelpContent_ElementBase_XML data)
        {
            byte[] Data = new byte[0];
            // A non-empty file path takes priority. If that file does not exist, the result is
            // empty and RTF_Data is not consulted.
            if (!string.IsNullOrEmpty(data.RTF_FilePath))
            {
                FileInfo rtfFile = new FileInfo(data.RTF_FilePath);
                if (rtfFile.Exists)
                {
                    using (FileStream Stream = new FileStream(rtfFile.FullName, FileMode.Open, FileAccess.Read))
                    {
                        BinaryReader BinReader = new BinaryReader(Stream);
                        // Reads the whole file by its length. The cast to int means the method
                        // relies on the file size fitting in an int.
                        Data = new System.IO.MemoryStream(BinReader.ReadBytes((int)rtfFile.Length)).ToArray();
                        BinReader.Close();
                        Stream.Close();
                    }
                }
            }
            else if (!string.IsNullOrEmpty(data.RTF_Data))
            {
                // Invalid base64 throws FormatException, and the exception propagates out of the
                // constructor.
                byte[] inData = Convert.FromBase64String(data.RTF_Data);
                Data = inData;
            }
            return Data;
        }
        #endregion Constructors

        #region Serializers
        public virtual HelpContent_ElementBase_XML GetHelpSaveData()
        {

            HelpContent_ElementBase_XML xmlOut = new HelpContent_ElementBase_XML();
            // The constructor always sets RTF, so the throw is reached only if a subclass changes
            // ContentType through its protected setter.
            if (this.ContentType == HelpContentType.RTF)
            {
                xmlOut.ContentType = HelpContentType.RTF;
                xmlOut.RTF_Data = Convert.ToBase64String(this.RTF_File);
            }
            else
            {
                throw new ArgumentOutOfRangeException("ContentType", "Only RTF data is supported for saving");
            }
            
            return xmlOut;
        }

        #endregion
        #region Properties
        public HelpContentType ContentType
        {
            get; protected set;
        }
        public byte[] RTF_File
        {
            get
            {
                // A null stored value is reported as a fresh empty array, so readers never see
                // null.
                if(_RTF_File != null)
                { 
                    return this._RTF_File; 
                }
                else
                {
                    return new byte[0];
                }
            }
            set
            {
                // Compares references, so assigning a different array with the same bytes still
                // raises the notification.
                if (value != _RTF_File)
                {
                    _RTF_File = value;
                    this.OnPropertyChanged("RTF_File");
                }
            }
        }

        public bool IsReadOnly
        {
            get { return this._IsReadOnly; }
            set
            {
                if (this._IsReadOnly != value)
                {
                    this._IsReadOnly = value;
                    this.OnPropertyChanged("IsReadOnly");
                }
            }
        }
        #endregion
        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected  void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion PropertyChanged
        ~HelpContentBase()
        {
        }
    }
}

using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace CalAppPlatform
{
    // Reads and writes the program's XML files with XmlSerializer. Writes go to a temporary file first, then replace the target,
    // so a failed write never leaves a half file.
    public static class CalXML_Writer
    {
        public static object GetSerializedData(Type type, string path)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (!File.Exists(path))
                return null;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        public static T GetSerializedData<T>(string path) where T : class
        {
            return GetSerializedData(typeof(T), path) as T;
        }

        // createBackup keeps the file being replaced as "<path>.bak".
        public static void WriteXMLString(string path, object data, bool createBackup = false, XmlAttributeOverrides overrides = null)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException(nameof(path));
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            path = Path.GetFullPath(path);
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);

            var serializer = overrides == null ? new XmlSerializer(data.GetType()) : new XmlSerializer(data.GetType(), overrides);
            string temp = path + ".tmp";
            lock (Writing) // two threads saving one file (the settings) would share its temporary file
            {
                using (var writer = XmlWriter.Create(temp, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
                {
                    serializer.Serialize(writer, data);
                }
                if (File.Exists(path))
                {
                    if (createBackup)
                        File.Copy(path, path + ".bak", true);
                    File.Delete(path);
                }
                File.Move(temp, path);
            }
        }

        static readonly object Writing = new object();

        public static void WriteXMLString(FileInfo file, object data, bool createBackup = false)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            WriteXMLString(file.FullName, data, createBackup);
        }

        public static string GetXmlString(string path)
        {
            return File.ReadAllText(path, Encoding.UTF8);
        }

        // A read stream on the file, shared with writers. memoryMapped tells whether the stream is a memory-mapped view
        // (never, here: a plain file stream serves every size this program reads).
        public static Stream GetRawFileStream(string path, ref bool memoryMapped)
        {
            memoryMapped = false;
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
    }
}

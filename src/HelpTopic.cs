/*
 * Reads help topic ids from a text file of lines like "#define Getting_Started<TAB>12", which
 * yields the name "Getting Started" and the id 12. Lines that do not fit this form are skipped,
 * and a missing file yields an empty array. Topics compare equal by TopicID alone, and the hash
 * code follows the same rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CalMAN_Workflow
{
    public class HelpTopic
    {
        public int TopicID { get;  private set; }
        public string TopicName { get;  private set; }

        protected HelpTopic(int ID, string Name)
        {
            this.TopicID = ID;
            this.TopicName = Name;
        }

        public static bool operator ==(HelpTopic lhObj, HelpTopic rhObj)
        {
            // If either side is null, the two are equal only when both are null, so no member is
            // read from a null reference.
            if (Object.ReferenceEquals(lhObj, null) || Object.ReferenceEquals(rhObj, null))
            {
                return Object.ReferenceEquals(lhObj, rhObj);
            }
            return (lhObj.TopicID == rhObj.TopicID);
        }

        public static bool operator !=(HelpTopic lhObj, HelpTopic rhObj)
        {
            return !(lhObj == rhObj);
        }

        public override int GetHashCode()
        {
            return this.TopicID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // A non-HelpTopic argument becomes null through the as cast and so compares unequal.
            return (this == obj as HelpTopic);
        }

        public override string ToString()
        {
            return this.TopicName + " - " + this.TopicID;
        }

        public static HelpTopic[] GetHelpTopics(string helpFilePath)
        {
            List<HelpTopic> retObj = new List<HelpTopic>();
            if (System.IO.File.Exists(helpFilePath))
            {
                using (StreamReader file = File.OpenText(helpFilePath))
                {
                    string line = file.ReadLine();
                    while (line != null)
                    {
                        HelpTopic NewTopic;
                        if (TryParse_hFile(line, out NewTopic))
                        {
                            retObj.Add(NewTopic);
                        }
                        line = file.ReadLine();
                    };
                }
            }
            return retObj.ToArray();
        }

        static bool TryParse_hFile(string line, out HelpTopic newTopic)
        {
            newTopic = null;
            // Removes every occurrence of "#define ", not only the one at the start of the line.
            string lineVal = line.Replace("#define ", "");
            string[] sVals = lineVal.Split('\t');
            // Requires exactly one tab. A line separated by spaces, or one with an extra tab, is
            // skipped, and so is a line whose second part is not an integer.
            if (sVals.Length == 2)
            {
                string Name = sVals[0];
                int ID;
                if (int.TryParse(sVals[1], out ID))
                {
                    newTopic = new HelpTopic(ID, Name.Replace("_", " "));
                    return true;
                }
            }
            return false;
        }
    }
}

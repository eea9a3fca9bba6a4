/*
 * Reads a text file whose first line is a bit depth and whose later lines are R,G,B integers. Each
 * channel is rescaled to the requested bit depth by bit shifting, and the encoded RGB index of
 * each triplet is returned in file order. Lines without exactly three comma-separated fields are
 * skipped. A non-integer field makes int.Parse throw.
 */
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.IO;

namespace CalMAN_Workflow
{
    internal static class FileToTripletParser
    {
        public static List<ulong> ParseFileToIndex(String path, int outputBitDepth)
        {
            List<ulong> parsedTriplets = new List<ulong>();

            using (StreamReader sr = new StreamReader(path))
            {
                int parsedBitDepth = int.Parse(sr.ReadLine().Trim());
                // Example: a file depth of 8 with output 10 shifts left by 2, so 255 becomes 1020.
                // File 10 with output 8 shifts right, so 1023 becomes 255.
                bool adjustUp = outputBitDepth > parsedBitDepth;
                int adjustNumber = Math.Abs(outputBitDepth - parsedBitDepth);

                while (!sr.EndOfStream)
                {
                    String[] splitLine = sr.ReadLine().Split(',');

                    if (splitLine.Length != 3)
                    {
                        continue;
                    }

                    ushort R = AdjustString(splitLine[0], adjustUp, adjustNumber);
                    ushort G = AdjustString(splitLine[1], adjustUp, adjustNumber);
                    ushort B = AdjustString(splitLine[2], adjustUp, adjustNumber);

                    ulong index = ColorspacePublic.EncodeRGB_Index(R, G, B);

                    parsedTriplets.Add(index);
                }
            }

            return parsedTriplets;
        }

        private static ushort AdjustString(String stringVal, bool shiftUp, int shiftVal)
        {
            int parsedValue = int.Parse(stringVal);

            if (shiftVal == 0)
            {
                return (ushort)parsedValue;
            }
            
            if (shiftUp)
            {
                // The ushort cast keeps only the low 16 bits of the shifted value.
                return (ushort) (parsedValue << shiftVal);
            }
            else
            {
                return (ushort)(parsedValue >> shiftVal);
            }
        }
    }
}

using System.Collections.Generic;

namespace Cal.CalIO
{
    // An ANSI contrast checkerboard (cols x rows); the meter reads the patch at Col/Row.
    public class ANSI_Pattern : ISourcePattern
    {
        public int Columns { get; set; } = 4;
        public int Rows { get; set; } = 4;
        public int Col { get; set; }
        public int Row { get; set; }
        // Inverted board: the top-left patch is black.
        public bool Inverted { get; set; }
        public string MetaCommand { get { return "ANSI"; } }
        public string Description { get { return string.Format("ANSI {0}x{1} at {2}-{3}", Columns, Rows, Col, Row); } }

        // Whether the patch at col/row is white.
        public bool IsWhiteAt(int col, int row)
        {
            bool white = (col + row) % 2 == 0;
            return Inverted ? !white : white;
        }
    }
}

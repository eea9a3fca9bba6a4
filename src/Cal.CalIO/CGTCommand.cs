namespace Cal.CalIO
{
    // A colour-engine (CGT) command line a display supports, with what it produces.
    public class CGTCommand
    {
        public CGTCommand()
        {
        }

        public CGTCommand(CGTCommand other)
        {
            Command = other.Command;
            Format = other.Format;
            EOTF = other.EOTF;
            IsCube = other.IsCube;
            IsCubeRamp = other.IsCubeRamp;
            IsMatrixLUT = other.IsMatrixLUT;
            IsMatrixRamp = other.IsMatrixRamp;
            IsTG = other.IsTG;
            CubeSize = other.CubeSize;
        }

        public string Command { get; set; }
        public string Format { get; set; }
        public string EOTF { get; set; }
        public bool IsCube { get; set; }
        public bool IsCubeRamp { get; set; }
        public bool IsMatrixLUT { get; set; }
        public bool IsMatrixRamp { get; set; }
        public bool IsTG { get; set; }
        public int CubeSize { get; set; }
    }
}

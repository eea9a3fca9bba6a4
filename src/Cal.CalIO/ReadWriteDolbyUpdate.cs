using System;

namespace Cal.CalIO
{
    // Reads the Dolby Vision target patches and writes the Dolby update file into saveFolder.
    public class ReadWriteDolbyUpdate : MeterCommand
    {
        public ReadWriteDolbyUpdate(string saveFolder, string fileLocation)
            : base(RunType.CUBE, MeterCommandTypes.READDATA)
        {
            SaveFolder = saveFolder;
            FileLocation = fileLocation;
        }

        public string SaveFolder { get; private set; }
        public string FileLocation { get; private set; }

        protected override void Read(CalContext ctx)
        {
            throw new NotImplementedException("The Dolby Vision update (its patch list and file format) is not written yet.");
        }
    }
}

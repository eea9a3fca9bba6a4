using System.Collections.Generic;

namespace Cal.CalDB
{
    // The calibration workstation: its displays (one selected), its extra data, saved with SaveChanges.
    public interface IWorkstation
    {
        string Name { get; set; }
        IList<IDisplays> Displays { get; }
        IDisplays SelectedDisplay { get; set; }
        WorkstationAuxData AuxData { get; }
        bool SaveChanges();
    }
}

namespace Cal.CalDB
{
    // Extra data kept with a workstation (its colour-space targets: see WorkstationAuxData.Targets.cs).
    public partial class WorkstationAuxData
    {
    }
}

namespace Cal.CalDB
{
    // A display of a workstation; Row and Col place it in a display wall.
    public interface IDisplays
    {
        string Name { get; set; }
        string Manufacturer { get; set; }
        string Model { get; set; }
        string SerialNumber { get; set; }
        int Row { get; set; }
        int Col { get; set; }
    }
}

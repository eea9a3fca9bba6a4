namespace Cal.CalDB
{
    // A postal address as the records and report sources show it; SaveChanges/CancelChanges commit or drop edits.
    public interface IAddress
    {
        int AddressID { get; }
        string ContactName { get; set; }
        string Company { get; set; }
        string AddressLine1 { get; set; }
        string AddressLine2 { get; set; }
        string City { get; set; }
        string State { get; set; }
        string Zip { get; set; }
        string CityStateZip { get; }
        string Phone1 { get; set; }
        string Phone2 { get; set; }
        bool SaveChanges();
        bool CancelChanges();
    }
}

using System.Linq;

namespace Cal.CalDB
{
    // An address being used or edited in memory (a record's address, or one built by a report source).
    public class TemporaryAddress
    {
        public string ContactName { get; set; }
        public string Company { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }

        public string CityStateZip { get { return CityStateZipFormat(City, State, Zip); } }

        // "City, State Zip", leaving out the parts that are empty.
        public static string CityStateZipFormat(string city, string state, string zip)
        {
            string stateZip = string.Join(" ", new[] { state, zip }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
            return string.Join(", ", new[] { city, stateZip }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
        }

        public static TemporaryAddress FromXML(Address_XML xml)
        {
            if (xml == null)
                return new TemporaryAddress();
            return new TemporaryAddress
            {
                ContactName = xml.ContactName, Company = xml.Company, AddressLine1 = xml.AddressLine1, AddressLine2 = xml.AddressLine2,
                City = xml.City, State = xml.State, Zip = xml.Zip, Phone1 = xml.Phone1, Phone2 = xml.Phone2
            };
        }

        public Address_XML ToXML()
        {
            return new Address_XML
            {
                ContactName = ContactName, Company = Company, AddressLine1 = AddressLine1, AddressLine2 = AddressLine2,
                City = City, State = State, Zip = Zip, Phone1 = Phone1, Phone2 = Phone2
            };
        }
    }
}

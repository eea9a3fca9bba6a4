/*
 * Holds one address for report output: contact name, company, two address lines, city, state, zip
 * and two phone numbers. It is filled from an Address_XML or a TemporaryAddress and can be turned
 * back into a TemporaryAddress. Every stored field goes through a setter that raises
 * PropertyChanged only when the value actually changes, so bound views refresh field by field.
 * SaveChanges and CancelChanges return false without reading or changing any state.
 */
using Cal.CalDB;
using System.ComponentModel;

namespace CalMAN_Workflow {
    public class Address_ReportSource : IAddress, INotifyPropertyChanged {
        public Address_ReportSource() { }

        /// <summary>
        /// Copies the nine fields through the property setters. No handler can be attached during
        /// construction, so no events fire here. AddressID is not copied and keeps its default of
        /// 0.
        /// </summary>
        public Address_ReportSource(Address_XML sourceAddress) {
            this.ContactName = sourceAddress.ContactName;
            this.Company = sourceAddress.Company;
            this.AddressLine1 = sourceAddress.AddressLine1;
            this.AddressLine2 = sourceAddress.AddressLine2;
            this.City = sourceAddress.City;
            this.State = sourceAddress.State;
            this.Zip = sourceAddress.Zip;
            this.Phone1 = sourceAddress.Phone1;
            this.Phone2 = sourceAddress.Phone2;
        }

        /// <summary>
        /// Uses the same copy routine as later updates, so construction and refresh stay in step. A
        /// null argument throws inside that method.
        /// </summary>
        public Address_ReportSource(TemporaryAddress sourceAddress) {
            UpdateFromTemporraryAddress(sourceAddress);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// No code in this class assigns this property, so it stays 0 for every instance.
        /// </summary>
        public int AddressID {
            get;
            private set;
        }

        private string _ContactName;
        public string ContactName {
            get { return _ContactName; }
            set {
                // String != compares values, not references. Assigning an equal string therefore
                // raises no event, and assigning null over null stays silent too.
                if(value != _ContactName) {
                    _ContactName = value;
                    OnPropertyChanged("ContactName");
                }
            }
        }

        private string _Company;
        public string Company {
            get { return _Company; }
            set {
                if(value != _Company) {
                    _Company = value;
                    OnPropertyChanged("Company");
                }
            }
        }

        private string _AddressLine1;
        public string AddressLine1 {
            get { return _AddressLine1; }
            set {
                if(value != _AddressLine1) {
                    _AddressLine1 = value;
                    OnPropertyChanged("AddressLine1");
                }
            }
        }

        private string _AddressLine2;
        public string AddressLine2 {
            get { return _AddressLine2; }
            set {
                if(value != _AddressLine2) {
                    _AddressLine2 = value;
                    OnPropertyChanged("AddressLine2");
                }
            }
        }


        private string _City;
        public string City {
            get { return _City; }
            set {
                if(value != _City) {
                    _City = value;
                    OnPropertyChanged("City");
                }
            }
        }

        private string _State;
        public string State {
            get { return _State; }
            set {
                if(value != _State) {
                    _State = value;
                    OnPropertyChanged("State");
                }
            }
        }

        private string _Zip;
        public string Zip {
            get { return _Zip; }
            set {
                if(value != _Zip) {
                    _Zip = value;
                    OnPropertyChanged("Zip");
                }
            }
        }

        /// <summary>
        /// This value has no backing field and is rebuilt on every read. A change to City, State or
        /// Zip raises an event only under that field's own name, never under "CityStateZip".
        /// </summary>
        public string CityStateZip {
            get { return TemporaryAddress.CityStateZipFormat(City, State, Zip); }
        }

        private string _Phone1;
        public string Phone1 {
            get { return _Phone1; }
            set {
                if(value != _Phone1) {
                    _Phone1 = value;
                    OnPropertyChanged("Phone1");
                }
            }
        }

        private string _Phone2;
        public string Phone2 {
            get { return _Phone2; }
            set {
                if(value != _Phone2) {
                    _Phone2 = value;
                    OnPropertyChanged("Phone2");
                }
            }
        }

        /// <summary>
        /// Always returns false and stores nothing.
        /// </summary>
        public bool SaveChanges() {
            return false;
        }

        /// <summary>
        /// converts the internal state to TemporaryAddress
        /// </summary>
        public TemporaryAddress ToTemporaryAddress() {
            // Builds a new object on every call, with the nine text fields copied over. AddressID
            // has no counterpart here and is not carried.
            return new TemporaryAddress {
                ContactName = this.ContactName,
                Company = this.Company,
                AddressLine1 = this.AddressLine1,
                AddressLine2 = this.AddressLine2,
                City = this.City,
                State = this.State,
                Zip = this.Zip,
                Phone1 = this.Phone1,
                Phone2 = this.Phone2
            };
        }

        /// <summary>
        /// Assigns through the setters in this order, so each field that differs raises its own
        /// PropertyChanged event and unchanged fields stay silent. A null tempAddress throws
        /// NullReferenceException before any field is changed.
        /// </summary>
        public void UpdateFromTemporraryAddress(TemporaryAddress tempAddress) {
            this.ContactName = tempAddress.ContactName;
            this.Company = tempAddress.Company;
            this.AddressLine1 = tempAddress.AddressLine1;
            this.AddressLine2 = tempAddress.AddressLine2;
            this.City = tempAddress.City;
            this.State = tempAddress.State;
            this.Zip = tempAddress.Zip;
            this.Phone1 = tempAddress.Phone1;
            this.Phone2 = tempAddress.Phone2;
        }

        /// <summary>
        /// Always returns false and reverts nothing.
        /// </summary>
        public bool CancelChanges() {
            return false;
        }

        protected void OnPropertyChanged(string propertyName) {
            // The handler is copied to a local first, so a subscriber that detaches between the
            // null check and the call cannot cause a call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

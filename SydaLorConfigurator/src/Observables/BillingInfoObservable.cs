/*
 * Wraps a billing record created by DataFactory so WPF bindings can follow edits. Each property
 * reads and writes straight through to the wrapped Data and, on set, raises PropertyChanged under
 * its own name. Card fields and address fields sit side by side as flat properties. When Data is
 * replaced or changed outside these setters, NotifyAllPropertyChanges raises the field names again
 * so bound controls read the current values.
 */
using BrilaVan.Data;

namespace SydaLorConfigurator.Observables
{
    class BillingInfoObservable : Observable<IBillingInfo>, IBillingInfo
    {
        public BillingInfoObservable()
        {
            this.Data = DataFactory.CreateBillingInfo();
        }

        public string cardType
        {
            get
            {
                return this.Data.cardType;
            }

            set
            {
                // Data is written before the event fires, so a handler that reads cardType during
                // the notification sees the new value; the name string must match the property
                // name exactly for bindings to react.
                this.Data.cardType = value;
                this.OnPropertyChanged("cardType");
            }
        }

        public string cardNumber
        {
            get
            {
                return this.Data.cardNumber;
            }

            set
            {
                this.Data.cardNumber = value;
                this.OnPropertyChanged("cardNumber");
            }
        }

        public string name
        {
            get
            {
                return this.Data.name;
            }

            set
            {
                this.Data.name = value;
                this.OnPropertyChanged("name");
            }
        }
        public string street
        {
            get
            {
                return this.Data.street;
            }

            set
            {
                this.Data.street = value;
                this.OnPropertyChanged("street");
            }
        }
        public string apartment
        {
            get
            {
                return this.Data.apartment;
            }

            set
            {
                this.Data.apartment = value;
                this.OnPropertyChanged("apartment");
            }
        }
        public string city
        {
            get
            {
                return this.Data.city;
            }

            set
            {
                this.Data.city = value;
                this.OnPropertyChanged("city");
            }
        }
        public string stateCode
        {
            get
            {
                return this.Data.stateCode;
            }

            set
            {
                this.Data.stateCode = value;
                this.OnPropertyChanged("stateCode");
            }
        }
        public string zipCode
        {
            get
            {
                return this.Data.zipCode;
            }

            set
            {
                this.Data.zipCode = value;
                this.OnPropertyChanged("zipCode");
            }
        }

        public string securityCode
        {
            get
            {
                return this.Data.securityCode;
            }

            set
            {
                this.Data.securityCode = value;
                this.OnPropertyChanged("securityCode");
            }
        }
        /// <summary>
        /// The value is stored as given, with no range check here; expirationYear follows the same
        /// write-then-notify pattern.
        /// </summary>
        public int expirationMonth
        {
            get
            {
                return this.Data.expirationMonth;
            }

            set
            {
                this.Data.expirationMonth = value;
                this.OnPropertyChanged("expirationMonth");
            }
        }
        public int expirationYear
        {
            get
            {
                return this.Data.expirationYear;
            }

            set
            {
                this.Data.expirationYear = value;
                this.OnPropertyChanged("expirationYear");
            }
        }

        /// <summary>
        /// Replacing the address raises notifications for the six flat address names rather than
        /// for "address" itself, so bindings to name, street, apartment, city, stateCode and
        /// zipCode read their values again; those getters still read Data's own fields.
        /// </summary>
        public IAddress address
        {
            get
            {
                return this.Data.address;
            }

            set
            {
                this.Data.address = value;
                this.OnPropertyChanged("name");
                this.OnPropertyChanged("street");
                this.OnPropertyChanged("apartment");
                this.OnPropertyChanged("city");
                this.OnPropertyChanged("stateCode");
                this.OnPropertyChanged("zipCode");
            }
        }

        /// <summary>
        /// Raises eleven names, the six address fields followed by the five card fields; "address"
        /// is not among them.
        /// </summary>
        public override void NotifyAllPropertyChanges()
        {
            this.OnPropertyChanged("name");
            this.OnPropertyChanged("street");
            this.OnPropertyChanged("apartment");
            this.OnPropertyChanged("city");
            this.OnPropertyChanged("stateCode");
            this.OnPropertyChanged("zipCode");

            this.OnPropertyChanged("cardType");
            this.OnPropertyChanged("cardNumber");
            this.OnPropertyChanged("securityCode");
            this.OnPropertyChanged("expirationMonth");
            this.OnPropertyChanged("expirationYear");
        }
    }
}

/*
 * Wraps a customer record from DataFactory so that edits to email and password write through to
 * Data and raise PropertyChanged for bound controls.
 */
using System.Security;
using BrilaVan.Data;

namespace SydaLorConfigurator.Observables
{
    class CustomerObservable : Observable<ICustomer>, ICustomer
    {
        public CustomerObservable()
        {
            this.Data = DataFactory.CreateCustomer();
        }

        public string email
        {
            get
            {
                return this.Data.email;
            }

            set
            {
                this.Data.email = value;
                this.OnPropertyChanged("email");
            }
        }
        public string password
        {
            get
            {
                return this.Data.password;
            }

            set
            {
                this.Data.password = value;
                this.OnPropertyChanged("password");
            }
        }

        /// <summary>
        /// Raises both names so that, after Data is replaced, bindings can read the new record's
        /// values.
        /// </summary>
        public override void NotifyAllPropertyChanges()
        {
            this.OnPropertyChanged("email");
            this.OnPropertyChanged("password");
        }
    }
}

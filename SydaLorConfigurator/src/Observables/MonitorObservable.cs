/*
 * Wraps a monitor record from DataFactory and forwards every property to it. Only email and
 * enableUploadData raise PropertyChanged, both in their setters and in NotifyAllPropertyChanges.
 * The setters for id, active, phone, the carrier fields and the two type lists change Data without
 * notifying. A control bound to one of those keeps the value it read at binding time until it
 * reads again.
 */
using System;
using BrilaVan.Data;
using System.Collections.Generic;

namespace SydaLorConfigurator.Observables
{
    class MonitorObservable : Observable<IMonitor>, IMonitor
    {
        public MonitorObservable()
        {
            this.Data = DataFactory.CreateMonitor();
        }

        public string id
        {
            get
            {
                return this.Data.id;
            }

            set
            {
                this.Data.id = value;
            }
        }

        public bool active
        {
            get
            {
                return this.Data.active;
            }

            set
            {
                this.Data.active = value;
            }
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
        public string phone
        {
            get
            {
                return this.Data.phone;
            }

            set
            {
                this.Data.phone = value;
            }
        }
        public string carrierId
        {
            get
            {
                return this.Data.carrierId;
            }

            set
            {
                this.Data.carrierId = value;
            }
        }
        public string carrierEmail
        {
            get
            {
                return this.Data.carrierEmail;
            }

            set
            {
                this.Data.carrierEmail = value;
            }
        }
        public bool enableUploadData
        {
            get
            {
                return this.Data.enableUploadData;
            }

            set
            {
                this.Data.enableUploadData = value;
                this.OnPropertyChanged("enableUploadData");
            }
        }


        /// <summary>
        /// The getter returns Data's own list instance, so adding or removing entries edits the
        /// record directly; List&lt;int&gt; raises no change events, so bindings are not told.
        /// </summary>
        public List<Int32> enabledAlertTypes
        {
            get
            {
                return this.Data.enabledAlertTypes;
            }

            set
            {
                this.Data.enabledAlertTypes = value;
            }
        }
        public List<Int32> enabledObjectTypes
        {
            get
            {
                return this.Data.enabledObjectTypes;
            }

            set
            {
                this.Data.enabledObjectTypes = value;
            }

        }

        /// <summary>
        /// Lists only the two properties whose setters notify.
        /// </summary>
        public override void NotifyAllPropertyChanges()
        {
            this.OnPropertyChanged("email");
            this.OnPropertyChanged("enableUploadData");
        }
    }
}

using System.Collections.Generic;

namespace BrilaVan.Data
{
    internal class Monitor : IMonitor
    {
        public Monitor() {
            // Nothing to do here.  Just instantiate the config base.            
        }

        /// <summary>
        /// Only email is set here; id stays null until assigned.
        /// </summary>
        public Monitor(string userEmail)
        {
            email = userEmail;
        }

        /// <summary>
        /// Copies the id, the upload flag and the type lists from the config.
        /// </summary>
        public Monitor(IMonitorConfig config) {
            id = config.id;
            enableUploadData = config.enableUploadData;
            enabledAlertTypes = new List<int>(config.enabledAlertTypes);
            enabledObjectTypes = new List<int>(config.enabledObjectTypes);
        }
 
       // Monitor configurations
        public string id {get; set;}
        public bool enableUploadData { get; set; }
        /// <summary>
        /// The lists start empty rather than null, so callers can add to them without checking
        /// first.
        /// </summary>
        public List<int> enabledAlertTypes { get; set;} = new List<int>();
        public List<int> enabledObjectTypes { get; set; } = new List<int>();

        // Monitor fields
        public bool active{get;set;}
        public string phone{get;set;}
        public string email {get;set;}

        public string carrierId {get;set;}

        public string carrierEmail {get;set;}

    }
}

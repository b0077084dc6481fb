/*
 * Holds the settings a monitor is configured with: an id, an upload flag and two integer type
 * lists, which start empty rather than null.
 */
using System.Collections.Generic;

namespace BrilaVan.Data
{
    internal class MonitorConfig : IMonitorConfig
    {
        public MonitorConfig() {
            // Nothing to do here.  Just instantiate the config base.            
            enabledAlertTypes = new List<int>();
            enabledObjectTypes = new List<int>();
        }
        public string id {get; set;}
        public bool enableUploadData { get; set; }
        public List<int> enabledAlertTypes { get; set;}
        public List<int> enabledObjectTypes { get; set; }
    }
}

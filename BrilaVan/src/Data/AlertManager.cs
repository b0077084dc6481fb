/*
 * Turns a comma-separated alert string into an alert object plus a map of media references,
 * filters it against the current monitor's enabled sound and object types, and posts it through
 * CustomerManager. ReceiveAlertData drives the path: ParseAlertData fills a fresh AlertFileData,
 * and PostAlert runs only when parsing returns an alert. The customerManager field is shared by
 * login, logout and posting, and only Login re-reads CustomerManager.Instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace BrilaVan.Data
{
    /// <summary>
    /// Holds the media references of one alert under the keys "audio", "camera0" and "camera1",
    /// which ParseAlertData writes through its own constants of the same values.
    /// </summary>
    class AlertFileData : Dictionary<string, string>
    {
        public const string AUDIO = "audio";
        public const string CAMERA0 = "camera0";
        public const string CAMERA1 = "camera1";

        public AlertFileData()
        {
        }
    }

    public class AlertManager
    {
        /// <summary>
        /// Item names are compared case-sensitively, and an item matching none of these names is
        /// ignored.
        /// </summary>
        private const string ALERT_ITEM_EVENT_RESULT = "EVENT_RESULT";
        private const string ALERT_ITEM_SOI_ID = "soiId";
        private const string ALERT_ITEM_SOINAME = "soiName";
        private const string ALERT_ITEM_SCORE = "score";
        private const string ALERT_ITEM_OOI_ID = "ooiId";
        private const string ALERT_ITEM_OOINAME = "ooiName";
        private const string ALERT_ITEM_AUDIO = "audio";
        private const string ALERT_ITEM_CAMERA0 = "camera0";
        private const string ALERT_ITEM_CAMERA1 = "camera1";

        private CustomerManager customerManager;

        private static readonly Logger.ILogger log = Logger.LoggerFactory.Create("AlertManager");

        public AlertManager()
        {
            customerManager = CustomerManager.Instance;
        }

        /// <summary>
        /// Takes the live CustomerManager first: the controller disposes the last one when it stops.
        /// </summary>
        public async void Login()
        {
            try
            {
                customerManager = CustomerManager.Instance;
                await customerManager.Login();
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
            }
        }

        public async void Logout()
        {
            try
            {
                await customerManager.Logout();
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
            }
        }

        /// <summary>
        /// Async void: exceptions from parsing, such as a non-numeric soiId or score, are caught
        /// and logged here, and the alert is dropped.
        /// </summary>
        public async void ReceiveAlertData(string alertData)
        {
            try
            {
                // A new map on each call, so media references from one alert never carry into the
                // next.
                AlertFileData alertFileData = new AlertFileData();
                var alert = ParseAlertData(alertData, alertFileData);
                if (alert != null)
                {
                    // The bool result is not used, so a filtered or rejected alert ends here with
                    // only its log line.
                    await PostAlert(alert, alertFileData);
                }
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
            }
        }

        private async Task<bool> PostAlert(IAlert alert, Dictionary<string, string> alertFileData)
        {
            if (await customerManager.EnsureLogin())
            {
                IMonitorConfig monitor = customerManager.Monitor;
                bool isSoundInterested = false;
                bool isObjectInterested = false;
                // An empty enabledAlertTypes list leaves isSoundInterested false, so no sound can
                // qualify; it does not mean every type is allowed.
                if (monitor.enabledAlertTypes.Count > 0)
                {
                    // One match is enough: with enabled types {3, 5} and sound ids {1, 5}, id 1 is
                    // skipped, id 5 sets the flag and the loop stops.
                    foreach (var soi in alert.soundOfInterests)
                    {
                        if (!monitor.enabledAlertTypes.Contains(soi.soiId))
                        {
                            continue;
                        }
                        isSoundInterested = true;
                        break;
                    }
                }

                if (monitor.enabledObjectTypes.Count > 0)
                {
                    foreach (var ooi in alert.objectOfInterests)
                    {
                        if (!monitor.enabledObjectTypes.Contains(ooi.ooiId))
                        {
                            continue;
                        }
                        isObjectInterested = true;
                        break;
                    }
                }

                // Either a matching sound or a matching object is enough to post the alert.
                if (!isSoundInterested && !isObjectInterested)
                {
                    log.Info("Detected sound or object but not interested");
                    return false;
                }

                return await customerManager.PostAlert(alert, alertFileData);
            }

            log.Warn("Failed to post alert message: not login yet");
            return false;
        }

        /// <summary>
        /// Returns null when the string has no sound or object id, or no audio or camera entry; a
        /// non-numeric EVENT_RESULT, id or score throws instead.
        /// </summary>
        private IAlert ParseAlertData(string alertData, AlertFileData fileData)
        {
            var alertDetail = new InternalAlert();
            var sounds = new List<ISoundOfInterest>();
            var objects = new List<IObjectOfInterest>();
            foreach (var kv in alertData.Split(','))
            {
                string value = kv.Trim();
                if (string.IsNullOrEmpty(value))
                {
                    continue;
                }

                // Exactly one colon is required, so an item whose value itself contains a colon
                // splits into three or more parts and is skipped.
                var pair = value.Split(':');
                if (pair.Length != 2)
                {
                    continue;
                }

                string itemName = pair[0].Trim();
                string itemValue = pair[1].Trim();
                if (string.IsNullOrEmpty(itemName) || string.IsNullOrEmpty(itemValue))
                {
                    continue;
                }

                if (ALERT_ITEM_EVENT_RESULT.Equals(itemName))
                {
                    // Parsed only to check that it is an integer; the number is discarded, but a
                    // non-numeric value throws and drops the alert.
                    int.Parse(itemValue);
                }
                else if (ALERT_ITEM_SOI_ID.Equals(itemName))
                {
                    // Each soiId starts a new sound, and the soiName and score items after it
                    // attach to that sound: "soiId:2,score:0.9,soiId:4,soiName:x" gives sound 2
                    // scored 0.9 and sound 4 named x.
                    var soi = new InternalSoundOfInterest(int.Parse(itemValue));
                    sounds.Add(soi);
                }
                else if (ALERT_ITEM_SOINAME.Equals(itemName))
                {
                    // A name or score that comes before any soiId has no sound to attach to and is
                    // dropped.
                    if (sounds.Count > 0)
                    sounds[sounds.Count - 1].soiName = itemValue;
                }
                else if (ALERT_ITEM_SCORE.Equals(itemName))
                {
                    // With the invariant culture the score needs a dot as its decimal separator,
                    // as in "0.75", whatever the machine's locale.
                    if (sounds.Count > 0)
                    sounds[sounds.Count - 1].score = double.Parse(itemValue, CultureInfo.InvariantCulture);
                }
                else if (ALERT_ITEM_OOI_ID.Equals(itemName))
                {
                    // Same pattern as soiId: ooiName attaches to the latest object, and an ooiName
                    // before any ooiId is dropped.
                    var ooi = new InternalObjectOfInterest(int.Parse(itemValue));
                    objects.Add(ooi);
                }
                else if (ALERT_ITEM_OOINAME.Equals(itemName))
                {
                    if (objects.Count > 0)
                        objects[objects.Count - 1].ooiName = itemValue;
                }
                else if (ALERT_ITEM_AUDIO.Equals(itemName))
                {
                    // A repeated audio or camera item overwrites the earlier value, so the last
                    // one wins.
                    fileData[ALERT_ITEM_AUDIO] = itemValue;
                }
                else if (ALERT_ITEM_CAMERA0.Equals(itemName))
                {
                    fileData[ALERT_ITEM_CAMERA0] = itemValue;
                }
                else if (ALERT_ITEM_CAMERA1.Equals(itemName))
                {
                    fileData[ALERT_ITEM_CAMERA1] = itemValue;
                }
            }

            // && binds tighter than ||, so this reads (no sounds and no objects) or no media
            // entry: "soiId:2" alone returns null, and so does "audio:a" alone.
            if (sounds.Count ==0 && objects.Count == 0 || fileData.Count == 0)
            {
                return null;
            }

            // Only the two lists are set; time, monitorId and the URL properties keep their
            // defaults, and the media references travel separately in fileData.
            alertDetail.soundOfInterests = sounds;
            alertDetail.objectOfInterests = objects;
            return alertDetail;
        }

        private class InternalSoundOfInterest : ISoundOfInterest
        {
            public InternalSoundOfInterest(int id)
            {
                soiId = id;
            }
            public int soiId { get; set; }

            public string soiName { get; set; }
            public double score { get; set; }
        }

        private class InternalObjectOfInterest : IObjectOfInterest
        {
            public InternalObjectOfInterest(int id)
            {
                ooiId = id;
            }
            public int ooiId { get; set; }

            public string ooiName { get; set; }
        }

        private class InternalAlert : IAlert
        {
            public InternalAlert()
            {
                soundOfInterests = new List<ISoundOfInterest>();
                objectOfInterests = new List<IObjectOfInterest>();
            }
            public DateTime time { get; set; }
            public string monitorId { get; set; }
            public string audioUrl { get; set; }
            public string camera0Url { get; set; }
            public string camera1Url { get; set; }
            public List<ISoundOfInterest> soundOfInterests { get; set; }
            public List<IObjectOfInterest> objectOfInterests { get; set; }
        }
    }
}

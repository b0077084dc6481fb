/*
 * Stores received sound events, folding each new one into the last stored event when its key
 * matches and it starts within five seconds of that event's end, otherwise appending it. Either
 * way the key's configuration is looked up and an alert logged when enabled; a lock on the
 * instance serializes calls.
 */
using BrilaVan.Data;
using BrilaVan.Logger;
using System.Collections.Generic;
using System.Reflection;

namespace SoundMonitor.Data
{
    class SoundEventManager : ISoundEventListener
    {
        private static readonly ILogger log = LoggerFactory.Create(MethodBase.GetCurrentMethod().DeclaringType);
        private SoundEventConfigManager soundEventConfigManager = new SoundEventConfigManager();
        private List<ISoundEvent> events = new List<ISoundEvent>();
        private const int MERGE_GAP_IN_SECONDS = 5;

        public void EventReceived(ISoundEvent soundEvent)
        {
            lock (this)
            {
                ISoundEvent currentEvent = GetCurrentEvent();
                if (!MergeEvent(currentEvent, soundEvent))
                {
                    events.Add(soundEvent);
                    log.Info("Received a sound event: " + soundEvent.Info);
                    HandleEvent(soundEvent);
                } else
                {
                    // A merged event is not added, but HandleEvent still runs with the new event,
                    // so the alert log shows its own times rather than the extended ones.
                    HandleEvent(soundEvent);
                }
            }

        }

        private ISoundEvent GetCurrentEvent()
        {
            if (events.Count > 0)
            {
                return events[events.Count - 1];
            }

            return null;
        }

        private bool MergeEvent(ISoundEvent currentEvent, ISoundEvent newEvent)
        {
            if (currentEvent == null)
            {
                return false;
            }

            if (currentEvent.Key != newEvent.Key)
            {
                return false;
            }

            // Example: if the stored event ends at 10 s, a new one starting at 15 s merges, while
            // one starting at 16 s is stored separately.
            if (newEvent.StartTime > currentEvent.EndTime.AddSeconds(MERGE_GAP_IN_SECONDS))
            {
                return false;
            }

            // The later end time is kept, so a new event that ends earlier never shortens the
            // stored one.
            if (newEvent.EndTime > currentEvent.EndTime)
            {
                currentEvent.EndTime = newEvent.EndTime;
            }

            return true;
        }

        private void HandleEvent(ISoundEvent soundEvent)
        {
            ISoundEventConfig config = soundEventConfigManager.GetSoundEventConfig(soundEvent.Key);
            if (config != null && config.Enabled)
            {
                log.Info("Trigger a sound event alert: " + soundEvent.Info);
            }

        }
    }
}

/*
 * Returns a new SoundEventManager already holding one fixed sample event.
 */
using System;
using BrilaVan.Data;

namespace SoundMonitor.Data
{
    class SoundEventListenerFactory
    {
        /// <summary>
        /// Created once per process, so every returned manager holds this same event object.
        /// </summary>
        private static ISoundEvent SAMPLE_EVENT = SoundEventFactory.CreateEvent("DogBark", 60, DateTime.Now, DateTime.Now.AddSeconds(10));

        public static ISoundEventListener Create()
        {
            SoundEventManager eventManager = new SoundEventManager();
            eventManager.EventReceived(SAMPLE_EVENT);

            return eventManager;
        }
    }
}

/*
 * Declares the one callback through which a sound event is handed to a listener.
 */
using BrilaVan.Data;

namespace SoundMonitor.Data
{
    interface ISoundEventListener
    {
        void EventReceived(ISoundEvent soundEvent);
    }
}

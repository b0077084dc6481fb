/*
 * Hands callers an AlertListener typed only as IAlertListener.
 */
using SoundMonitor;

namespace SoundMonitor
{
    public class AlertListenerFactory
    {
        public static IAlertListener Create()
        {
            return new AlertListener();
        }
    }
}

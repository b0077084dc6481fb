/*
 * Raises OnStop once, on a timer thread, after the given number of seconds. The parameterless
 * constructor creates no timer, so that instance never raises OnStop.
 */
using System.Timers;

namespace Executor
{
    public class StopListener
    {
        public delegate void StopEventListener();

        public event StopEventListener OnStop;

        Timer timer;

        public StopListener()
        {

        }

        public StopListener(int stopInSeconds)
        {
            timer = new System.Timers.Timer();
            // Seconds are converted to milliseconds; an interval of zero or less makes Timer throw
            // ArgumentException.
            timer.Interval = stopInSeconds * 1000;
            timer.Elapsed += (sender, e) =>
            {
                // Disabled first so the repeating timer fires only once.
                timer.Enabled = false;
                OnStopInternal();
            };
            timer.Start();
        }

        protected void OnStopInternal()
        {
            OnStop?.Invoke();
        }

    }
}

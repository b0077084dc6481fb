/*
 * Receives alert messages over ZeroMQ on a background thread and passes those starting with
 * "EVENT_RESULT" to an AlertManager. Start logs the manager in and launches the worker, which
 * binds a ROUTER socket on the loopback address at the ZEROMQ_PORT environment variable's port, or
 * 5556 if unset. Stop signals the shared CountdownEvent that the worker loop polls, then logs out.
 * WaitFinished blocks until the worker signals its own exit, and the receive timeout makes the
 * worker recheck the count every few seconds.
 */
using System;
using System.Threading;
using ZeroMQ;
using BrilaVan.Data;

namespace SoundMonitor
{
    public interface IAlertListener
    {
        void Start();
        void Stop();
        void WaitFinished();
        int TotalAlertCount();
    }

    class AlertListener : IAlertListener
    {
        private const string ALERT_ZEROMQ_ID = "AlertListener";
        private const string END_POINT_FORMAT = "tcp://127.0.0.1:{0}";
        /// <summary>
        /// Receive timeout in milliseconds; Stop is noticed only after the pending receive returns,
        /// so shutdown can take up to about seven seconds.
        /// </summary>
        private const int WAIT_ALERT_SLEEP_TIME = 6987;
        private const int EAGAIN_BLOCK_MODE_NO_MESSAGE = 11;

        private static readonly BrilaVan.Logger.ILogger log = BrilaVan.Logger.LoggerFactory.Create("SoundMonitor");

        /// <summary>
        /// Overwritten by StartZeroMQ before the worker reads it, so this initial value is never
        /// the one bound.
        /// </summary>
        private string ZEROMQ_PORT = "5556";
        private CountdownEvent countDown;
        private AlertManager alertManager = new AlertManager();

        /// <summary>
        /// Written only by the worker thread and read by TotalAlertCount callers; counts every
        /// message from the expected peer, not only EVENT_RESULT ones.
        /// </summary>
        private volatile int totalAlertCount = 0;

        public int TotalAlertCount() {
            return totalAlertCount;
        }

        public void Start()
        {
            alertManager.Login();
            StartZeroMQ();
        }

        public void Stop()
        {
            StopZeroMQ();
            alertManager.Logout();
        }

        public void WaitFinished()
        {
            if (countDown != null)
            {
                countDown.Wait();
                // Each Start creates a new event, so the next start-stop cycle does not reuse this
                // disposed one.
                countDown.Dispose();
            }
        }

        private void StartZeroMQ()
        {
            ZEROMQ_PORT = Environment.GetEnvironmentVariable("ZEROMQ_PORT");
            if (string.IsNullOrEmpty(ZEROMQ_PORT))
            {
                ZEROMQ_PORT = "5556";
            }

            // The count starts at 1 and one is added for the worker before it starts, so the loop
            // runs while the count is above 1, even when Stop comes before the worker's first line.
            // Stop drops it back to 1, and the worker's own final signal releases WaitFinished.
            countDown = new CountdownEvent(1);
            countDown.AddCount();
            Thread zeroThread = new Thread(InitializeZeroMQ);
            zeroThread.Start();
        }

        private void StopZeroMQ()
        {
            countDown.Signal();
        }

        private void InitializeZeroMQ()
        {
            string endpoint = string.Format(END_POINT_FORMAT, ZEROMQ_PORT);
            try
            {
                using (var context = new ZContext())
                using (var responder = new ZSocket(context, ZSocketType.ROUTER))
                {
                    responder.SetOption(ZSocketOption.RCVTIMEO, WAIT_ALERT_SLEEP_TIME);
                    responder.Bind(endpoint);

                    // A count above 1 means Stop has not been called yet.
                    while (countDown.CurrentCount > 1)
                    {
                        try
                        {
                            using (ZMessage request = responder.ReceiveMessage())
                            {
                                // A ROUTER socket puts the sender's routing identity in the first
                                // frame, so only peers whose identity equals ALERT_ZEROMQ_ID are
                                // handled; the next frame holds the text.
                                string topic = request.PopString();
                                if (ALERT_ZEROMQ_ID.Equals(topic))
                                {
                                    string message = request.PopString();
                                    if (message.StartsWith("EVENT_RESULT"))
                                    {
                                        log.Info(message);
                                        alertManager.ReceiveAlertData(message);
                                    } else
                                    {
                                        log.Debug(message);
                                    }

                                    totalAlertCount++;
                                }
                            }
                        } catch (ZException ex) {
                            // The no-message error from an expired wait is routine and not logged;
                            // any other error is warned and the loop keeps going.
                            if (ex.Error.Number != EAGAIN_BLOCK_MODE_NO_MESSAGE)
                            {
                                log.Warn(ex.Message);
                            }
                        }
                    }

                    responder.Unbind(endpoint, out ZError error);
                    if (error != null)
                    {
                        log.Debug("ZMQ unbind: " + error.Text);
                    }
                }
            } catch (ZException ex)
            {
                log.Warn(ex.Message);
            } finally
            {
                // Runs even when binding fails, so once Stop has also signalled the count reaches
                // zero and WaitFinished returns.
                countDown.Signal();
            }
        }

    }
}

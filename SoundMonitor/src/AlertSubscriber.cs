/*
 * Subscribes to a ZeroMQ publisher on localhost at the ZEROMQ_PORT port (default 5556) and passes
 * messages starting with "EVENT_RESULT" to an AlertManager, logging heartbeats at debug level.
 * Start logs in and launches a worker thread; Stop signals the shared CountdownEvent and logs out;
 * WaitFinished blocks until the worker has signalled too. The worker makes up to ten connection
 * attempts, each after a pause, and drops an attempt when its first receive times out; once any
 * message has arrived it stays on that socket until stopped.
 */
using BrilaVan.Data;
using BrilaVan.Logger;
using System;
using System.Threading;
using ZeroMQ;

namespace SoundMonitor
{
    class AlertSubscriber
    {
        private const string END_POINT_FORMAT = "tcp://localhost:{0}";
        /// <summary>
        /// Pause in milliseconds before every connection attempt, including the first.
        /// </summary>
        private const int WAIT_PUBLISHER_SLEEP_TIME = 5987;
        private const int WAIT_ALERT_SLEEP_TIME = 6987;
        
        private static readonly ILogger log = LoggerFactory.Create("SoundMonitor");
        private volatile CountdownEvent countDown;
        private string ZEROMQ_PORT = "5556";
        private AlertManager alertManager = new AlertManager();

        public AlertSubscriber()
        {
        }

        public void Start()
        {
            alertManager.Login();
            StartSubscriber();
        }

        public void Stop()
        {
            StopSubscriber();
            alertManager.Logout();
        }

        public void WaitFinished()
        {
            if (countDown != null)
            {
                countDown.Wait();
                countDown.Dispose();
            }
        }

        private void StartSubscriber()
        {
            ZEROMQ_PORT = Environment.GetEnvironmentVariable("ZEROMQ_PORT");
            if (string.IsNullOrEmpty(ZEROMQ_PORT))
            {
                ZEROMQ_PORT = "5556";
            }

            countDown = new CountdownEvent(1);
            Thread subThread = new Thread(InitializeSubscriber);
            subThread.Start();
        }

        private void StopSubscriber()
        {
            countDown.Signal();
        }

        private void InitializeSubscriber()
        {
            try
            {
                // Raises the count from 1 to 2 on the worker thread; Stop and the finally block
                // each remove one, so WaitFinished returns only after both.
                countDown.AddCount();
                using (var context = new ZContext())
                {
                    // Handling the no receiving message case caused by giving receiving message socket later than the publishing message one
                    bool isMessageReceived = false;
                    // Worst case with nothing ever arriving: ten rounds of a 5987 ms pause plus a
                    // 6987 ms timeout, about 130 seconds, before the worker gives up.
                    for (int i = 0; countDown.CurrentCount > 1 && !isMessageReceived && i < 10; i ++)
                    {
                        Thread.Sleep(WAIT_PUBLISHER_SLEEP_TIME);
                        using (var subscriber = new ZSocket(context, ZSocketType.SUB))
                        {
                            subscriber.Connect(string.Format(END_POINT_FORMAT, ZEROMQ_PORT));
                            // SUB filters match message prefixes, so only messages whose first
                            // frame starts with either string are delivered.
                            subscriber.SetOption(ZSocketOption.SUBSCRIBE, "EVENT_RESULT");
                            subscriber.SetOption(ZSocketOption.SUBSCRIBE, "HEARTBEAT");
                            subscriber.SetOption(ZSocketOption.RCVTIMEO, WAIT_ALERT_SLEEP_TIME);
                            while (countDown.CurrentCount > 1)
                            {
                                try
                                {
                                    using (var message = subscriber.ReceiveMessage())
                                    {
                                        isMessageReceived = true;
                                        var messageStr = message.PopString();
                                        if (messageStr.StartsWith("EVENT_RESULT"))
                                        {
                                            log.Info(messageStr);
                                            alertManager.ReceiveAlertData(messageStr);
                                        }
                                        else
                                        {
                                            log.Debug(messageStr);
                                        }
                                    }
                                } catch (ZException)
                                {
                                    // Before any message has arrived, a timeout drops this socket
                                    // and starts a new attempt; afterwards a timeout just rechecks
                                    // the stop condition.
                                    if (isMessageReceived)
                                    {
                                        continue;
                                    } else
                                    {
                                        break;
                                    }
                                }

                            }
                        }

                    }


                }

            }
            finally
            {
                // Also runs if socket setup throws, so the count still drops.
                countDown.Signal();

            }

        }



    }
}

/*
 * Pairs a sound-listener child process, registered under SOUND_LISTENER and launched from
 * wave2cloud.exe in the directory given by StringUtils, with the in-process AlertListener.
 * Starting reads the CustomerManager instance, then starts the listener and the process runner;
 * stopping reverses that order; waiting joins both and disposes the CustomerManager instance. The
 * Async variants run the same steps on the thread pool, and output from the child process is
 * forwarded to Debugger.
 */
using Executor;
using System;
using BrilaVan.Logger;
using BrilaVan.Data;
using Utils;
using System.Threading.Tasks;

namespace SoundMonitor
{
    public class Controller
    {
        private static readonly ILogger log = LoggerFactory.Create("SoundMonitor");
        private const string SOUND_LISTENER = "SOUND_LISTENER";
        private const string LISTENER = "/wave2cloud.exe";
        private const string EVENT_RESULT_PREFIX = "EVENT_RESULT:";
        private ProcessExecutorRunner executorRunner = new ProcessExecutorRunner();
        private AlertListener alertListener = new AlertListener();

        /// <summary>
        /// Read each time output arrives, so it can be set or replaced after construction; while
        /// null, output is dropped.
        /// </summary>
        public ProcessExecutor.OutputHandler Debugger { get; set; }

        public Controller()
        {
            Initialize();
        }

        public bool IsRunning()
        {
            return executorRunner.IsRunning();
        }

        public void Start()
        {
            StartInternal();
        }

        /// <summary>
        /// Returns before starting finishes and gives callers nothing to await or catch.
        /// </summary>
        public async void AsyncStart()
        {
            await Task.Run(() =>
            {
                StartInternal();
                return true;
            });
        }

        public void Stop()
        {
            StopInternal();
        }

        public async Task<bool> AsyncStop()
        {
            return await Task.Run(() =>
            {
                StopInternal();
                WaitFinishedInternal();
                return true;
            });
        }

        public void WaitFinished()
        {
            WaitFinishedInternal();
        }

        public async void AsyncRestart()
        {
            log.Debug("Restarting from service resuming");

            await Task.Run(() =>
            {
                // Stops only when the runner reports running, so a restart from a stopped state
                // just starts.
                if (executorRunner.IsRunning())
                {
                    StopInternal();
                    WaitFinishedInternal();
                }
                StartInternal();

                return true;
            });
        }

        private void StartInternal()
        {
            // Read and discarded so the shared instance is in place before the listener starts;
            // WaitFinishedInternal disposes it, so each start-stop cycle gets its own.
            _ = CustomerManager.Instance;


            alertListener.Start();
            executorRunner.Start();
        }

        private void StopInternal()
        {
            executorRunner.Stop();
            alertListener.Stop();
        }

        private bool WaitFinishedInternal()
        {
            executorRunner.WaitFinished();
            alertListener.WaitFinished();
            CustomerManager.DisposeInstance();

            return true;
        }

        private void Initialize()
        {
            string appPath = Utils.StringUtils.Wave2CloudPath();
            InitializeSoundListener(appPath);
        }

        private void InitializeSoundListener(string path)
        {
            executorRunner.AddExecutor(SOUND_LISTENER,
                ProcessExecutor.CreateExecutor((string data) => {
                    Debugger?.Invoke(data);
                },
                (string debugData) => {
                    Debugger?.Invoke(debugData);
                }),
                path + LISTENER, "LISTENER_KEY_PLACEHOLDER");
        }
    }
}

using BrilaVan.Logger;
using SoundMonitor;
using System.ServiceProcess;

namespace SydaLorService
{
    public class SydaLorService : ServiceBase
    {
        private Controller controller;
        private static readonly ILogger log = LoggerFactory.Create("SydaLorService");
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Starts true so a resume event arriving before OnStart never restarts the controller.
        /// </summary>
        private bool manuallyStopped = true;

        public SydaLorService()
        {
            // The appenders come from the service's App.config.
            log4net.Config.XmlConfigurator.Configure();
            InitializeComponent();

            controller = new Controller();
        }

        protected override void OnStart(string[] args)
        {
            // Cleared before starting, so later resume events restart the controller.
            manuallyStopped = false;
            controller.AsyncStart();
        }

        /// <summary>
        /// Returns once the controller has stopped, so the service is reported stopped only then,
        /// and a failure reaches the service control manager.
        /// </summary>
        protected override void OnStop()
        {
            controller.AsyncStop().Wait();
            manuallyStopped = true;
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus status)
        {
            if (!manuallyStopped)
            {
                // Only the two resume statuses restart; suspend and other statuses are ignored.
                if (status == PowerBroadcastStatus.ResumeSuspend || status == PowerBroadcastStatus.ResumeAutomatic)
                {
                    controller.AsyncRestart();
                }
            }

            // True accepts every power event, including suspend queries.
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "DalraTra";
            this.CanHandlePowerEvent = true;
        }
    }
}

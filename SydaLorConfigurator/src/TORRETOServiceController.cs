using System;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace SydaLorConfigurator
{
    class TORRETOServiceController
    {
        private const string SERVICE_NAME                  = "DalraTra";
        private const int    SERVICE_STATUS_WAIT_TIMEOUT   = 1000 * 10;

        /// <summary>
        /// Stops and restarts the service when it is running, otherwise only starts it. Each wait
        /// allows up to 10 seconds (1000 * 10 ms); WaitForStatus throws on timeout, so the task
        /// faults rather than returning false. The controller's service handle is released once
        /// the waits are over.
        /// </summary>
        public static async Task<bool> RestartService()
        {
            using (var controller = new ServiceController(SERVICE_NAME, Environment.MachineName))
            {
                // Status is read once here; if the service changes state before the task runs, Start
                // on a running service throws.
                if (controller.Status == ServiceControllerStatus.Running)
                {
                    // The blocking Stop/Start and status waits run on a pool thread so the caller's UI
                    // thread stays responsive.
                    return await Task.Run<bool>(() =>
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(SERVICE_STATUS_WAIT_TIMEOUT));
                        controller.Start();
                        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(SERVICE_STATUS_WAIT_TIMEOUT));
                        return true;
                    });
                }
                else
                {
                    return await Task.Run<bool>(() =>
                    {
                        controller.Start();
                        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(SERVICE_STATUS_WAIT_TIMEOUT));
                        return true;
                    });
                }
            }
        }
    }
}

using System.ServiceProcess;

namespace SydaLorService
{
    internal static class Program
    {
        private static void Main()
        {
            // Blocks until the service stops, while Windows drives OnStart and OnStop.
            ServiceBase.Run(new ServiceBase[]
            {
                new SydaLorService()
            });
        }
    }
}

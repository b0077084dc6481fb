// Stand-in for the sound listener program wave2cloud.exe (a microphone and a sound classifier), which
// cannot be had here. Its argument is ignored. It sends each line of the text file named by
// WAVE2CLOUD_EVENTS as one message to the alert listener's ROUTER socket, then runs until it is stopped.
using System;
using System.IO;
using System.Text;
using System.Threading;
using NetMQ;
using NetMQ.Sockets;

namespace Wave2Cloud
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string port = Environment.GetEnvironmentVariable("ZEROMQ_PORT");
            if (string.IsNullOrEmpty(port))
            {
                port = "5556";
            }

            using (var dealer = new DealerSocket())
            {
                // The first frame that the alert listener checks.
                dealer.Options.Identity = Encoding.UTF8.GetBytes("AlertListener");
                dealer.Connect("tcp://127.0.0.1:" + port);

                string events = Environment.GetEnvironmentVariable("WAVE2CLOUD_EVENTS");
                if (!string.IsNullOrEmpty(events))
                {
                    foreach (string line in File.ReadAllLines(events))
                    {
                        if (line.Trim().Length > 0)
                        {
                            dealer.SendFrame(line);
                            Console.WriteLine("sent " + line);
                        }
                    }
                }

                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

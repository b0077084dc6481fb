/*
 * Runs the sound monitoring parts end to end against the shared server: the service, the
 * Controller, the alert listener and AlertManager. The tests prepare a signed-in customer and
 * monitor, write an events file and a wav file into the data folder, and point environment
 * variables at them. They then check the alerts the server printed and, through /proc, whether any
 * wave2cloud.exe process remains. Settings pass through process environment variables and
 * CustomerManager's shared instance, so these tests depend on running one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrilaVan.Data;
using NetMQ;
using NetMQ.Sockets;
using SoundMonitor;
using Xunit;

namespace Backend.Tests
{
    [Collection("Server")]
    public class SoundMonitorTests
    {
        private readonly ServerFixture server;

        public SoundMonitorTests(ServerFixture fixture)
        {
            server = fixture;
        }

        /// <summary>
        /// Numeric /proc folders are processes; a process that ends during the scan makes the read
        /// throw IOException and is left out.
        /// </summary>
        private static int[] ListenerProcesses()
        {
            return Directory.GetDirectories("/proc")
                .Select(folder => Path.GetFileName(folder))
                .Where(name => name.All(char.IsDigit))
                .Where(name =>
                {
                    try
                    {
                        return File.ReadAllText("/proc/" + name + "/cmdline").Contains("wave2cloud.exe");
                    }
                    catch (IOException)
                    {
                        return false;
                    }
                })
                .Select(int.Parse).ToArray();
        }

        /// <summary>
        /// Runs the code in a Mono process of its own, as the service runs, where an exception that nothing catches ends
        /// the process (the test host lets such exceptions pass), and gives its exit code.
        /// </summary>
        private static int RunInMono(string code)
        {
            // The script sits in the data folder and ends with a half-second sleep, which gives
            // threads started by the code time to throw, so an uncaught exception shows up as a
            // non-zero exit code.
            string file = Path.Combine(BrilaVan.Utils.StringUtils.Wave2CloudDataPath(), "run.csx");
            File.WriteAllText(file, code + "\nSystem.Threading.Thread.Sleep(500);\n");
            // The csharp runner loads the two assemblies by relative name, so it runs in the test
            // binary folder, where they are built.
            var start = new ProcessStartInfo("csharp", "-r:BrilaVan.dll -r:SoundMonitor.dll \"" + file + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            using (Process mono = Process.Start(start))
            {
                // A hung script is killed after 30 seconds, before the assertion fails, so it does
                // not outlive the test.
                bool ended = mono.WaitForExit(30000);
                if (!ended)
                {
                    mono.Kill();
                }
                Assert.True(ended, "Timed out waiting for " + code);
                return mono.ExitCode;
            }
        }

        /// <summary>
        /// A signed-in customer whose monitor takes sound type 3, and a listener stand-in that sends one detection of it.
        /// </summary>
        private async Task<IMonitor> MonitorAndListener()
        {
            CustomerManager manager = await server.SignedIn(ServerFixture.NewEmail());
            IMonitor monitor = await server.CreateMonitor(manager, true, 3);
            string data = BrilaVan.Utils.StringUtils.Wave2CloudDataPath();
            File.WriteAllText(Path.Combine(data, "glass.wav"), "RIFF glass");
            // The events file holds a HEARTBEAT line and one EVENT_RESULT for sound type 3, with
            // soiName set to the monitor's id and audio naming glass.wav in the data folder.
            File.WriteAllText(Path.Combine(data, "events.txt"), "HEARTBEAT\nEVENT_RESULT:1,soiId:3,soiName:" + monitor.id + ",score:0.7,audio:glass.wav\n");
            Environment.SetEnvironmentVariable("WAVE2CLOUD_EVENTS", Path.Combine(data, "events.txt"));
            // Each test gets its own messaging port.
            Environment.SetEnvironmentVariable("ZEROMQ_PORT", ServerFixture.FreePort().ToString());
            // wave2cloud.exe is built beside the tests.
            Environment.SetEnvironmentVariable("WAVE2CLOUD_PATH", AppDomain.CurrentDomain.BaseDirectory);
            // The service starts from configs.json alone.
            CustomerManager.DisposeInstance();
            return monitor;
        }

        /// <summary>
        /// The service as Windows drives it.
        /// </summary>
        private class Service : SydaLorService.SydaLorService
        {
            public void Begin()
            {
                // Wraps OnStart and OnStop so tests can call them directly, with no start
                // arguments.
                OnStart(new string[0]);
            }

            public void End()
            {
                OnStop();
            }
        }

        [Fact]
        public async Task ServiceRelaysTheListenersEventsAndHasEndedTheListenerWhenItsStopReturns()
        {
            IMonitor monitor = await MonitorAndListener();

            var service = new Service();
            service.Begin();
            // Matching the quoted id finds alerts for this monitor only.
            ServerFixture.WaitFor(() => server.Alerts("\"" + monitor.id + "\"").Count == 1, "the alert");
            // The token is read while the customer is signed in; after End the server is expected
            // to answer 401 for it.
            string token = CustomerManager.Instance.AccessToken;
            service.End();

            // No listener process may remain once End returns.
            Assert.Empty(ListenerProcesses());
            var answer = await server.Http.GetAsync(server.Url + "/api/carriers?access_token=" + token);
            Assert.Equal(401, (int)answer.StatusCode);
        }

        [Fact]
        public async Task ControllerRelaysTheListenersEventsAcrossARestartAndStopsIt()
        {
            IMonitor monitor = await MonitorAndListener();

            var controller = new Controller();
            controller.Start();
            ServerFixture.WaitFor(() => server.Alerts("\"" + monitor.id + "\"").Count == 1, "the first alert");
            Assert.True(controller.IsRunning());

            controller.AsyncRestart();
            // A second alert is expected after the restart, and the longer limit allows for the
            // listener starting again.
            ServerFixture.WaitFor(() => server.Alerts("\"" + monitor.id + "\"").Count == 2, "the alert after the restart", 60);
            // Exactly one listener process runs after the restart.
            Assert.Single(ListenerProcesses());
            string token = CustomerManager.Instance.AccessToken;

            controller.Stop();
            controller.WaitFinished();

            Assert.False(controller.IsRunning());
            Assert.Empty(ListenerProcesses());
            var answer = await server.Http.GetAsync(server.Url + "/api/carriers?access_token=" + token);
            Assert.Equal(401, (int)answer.StatusCode);
        }

        [Fact]
        public void AlertListenerCountsTheMessagesFromTheListenerUntilItStops()
        {
            server.NewManager();
            string endpoint = "tcp://127.0.0.1:" + ServerFixture.FreePort();
            // ZEROMQ_PORT is set from the end of the endpoint before the listener is created.
            Environment.SetEnvironmentVariable("ZEROMQ_PORT", endpoint.Split(':').Last());
            IAlertListener listener = AlertListenerFactory.Create();
            listener.Start();

            using (var other = new DealerSocket())
            using (var soundListener = new DealerSocket())
            {
                // Three messages are sent under two set identities, and the count is expected to
                // settle at two.
                other.Options.Identity = Encoding.UTF8.GetBytes("Other");
                other.Connect(endpoint);
                other.SendFrame("EVENT_RESULT:1");
                soundListener.Options.Identity = Encoding.UTF8.GetBytes("AlertListener");
                soundListener.Connect(endpoint);
                soundListener.SendFrame("HEARTBEAT");
                soundListener.SendFrame("EVENT_RESULT:1");

                ServerFixture.WaitFor(() => listener.TotalAlertCount() == 2, "two messages");
                // The pause lets any later message be counted before the total is checked again,
                // so an over-count would show.
                Thread.Sleep(500);
                Assert.Equal(2, listener.TotalAlertCount());
            }

            listener.Stop();
            listener.WaitFinished();

            // A stop right after the start ends the listener all the same.
            Assert.Equal(0, RunInMono("var listener = SoundMonitor.AlertListenerFactory.Create();\n" +
                "for (int i = 0; i < 10; i++) { listener.Start(); listener.Stop(); listener.WaitFinished(); }"));
        }

        [Fact]
        public async Task AlertManagerKeepsOnlyTheItemsThatItReads()
        {
            CustomerManager manager = await server.SignedIn(ServerFixture.NewEmail());
            // Upload is off for this monitor, and the test expects no audio or camera URL in its
            // alert.
            IMonitor monitor = await server.CreateMonitor(manager, false, 3);
            var alertManager = new AlertManager();

            // No file given: dropped.
            alertManager.ReceiveAlertData("EVENT_RESULT:1,soiId:3,soiName:" + monitor.id + "-nofile");
            // A number that is not one: dropped, and the program goes on.
            Assert.Equal(0, RunInMono("new BrilaVan.Data.AlertManager().ReceiveAlertData(\"EVENT_RESULT:1,soiId:three,audio:a.wav\");"));
            // A name and a score before any soiId, and an item with two colons, are skipped.
            alertManager.ReceiveAlertData("EVENT_RESULT:1,soiName:early,score:0.5,soiId:3,soiName:" + monitor.id + ",camera0:a:b,audio:a.wav,ooiId:7,ooiName:cat");

            // Only the third message, which carries the monitor's own id, should reach the server.
            ServerFixture.WaitFor(() => server.Alerts("\"" + monitor.id + "\"").Count == 1, "the alert");
            Assert.Empty(server.Alerts(monitor.id + "-nofile"));
            // Json.Decode returns a dynamic object, so the printed alert's fields are read by
            // name.
            dynamic alert = System.Web.Helpers.Json.Decode(server.Alerts("\"" + monitor.id + "\"")[0]);
            Assert.Equal(1, (int)alert.soundOfInterests.Length);
            // A score of 0.0 shows that the early score:0.5 was not attached to the later sound.
            Assert.Equal(0.0, (double)alert.soundOfInterests[0].score);
            Assert.Equal("cat", (string)alert.objectOfInterests[0].ooiName);
            Assert.Null(alert.audioUrl);
            Assert.Null(alert.camera0Url);
        }
    }
}

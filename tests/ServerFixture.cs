/*
 * Provides the shared environment for tests that need the REST server: one fixture, shared through
 * the Server collection, starts the latest built RestServer.dll with dotnet on a free loopback
 * port, sets SERVER_URL to it and collects the server's standard output lines. Tests search those
 * lines for what the server printed, such as alert JSON and mailed links, and use the static
 * helpers to build customers, emails and monitors. NewManager and SignedIn dispose
 * CustomerManager's shared instance and build it again over a new data folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BrilaVan.Data;
using BrilaVan.Utils;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Starts the REST server stand-in on a loopback port, points SERVER_URL at it, and reads what it prints.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string PASSWORD = "secret 1";

        /// <summary>
        /// The server process, killed in Dispose.
        /// </summary>
        private readonly Process server;
        /// <summary>
        /// The server's standard output lines, added from the process's event handler and read by
        /// Alerts and OpenLink, so each access locks the list.
        /// </summary>
        private readonly List<string> lines = new List<string>();
        public readonly HttpClient Http = new HttpClient();
        public readonly string Url;

        public ServerFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test binary's folder to the folder that holds BackEnd.sln, which the
            // RestServer build is found relative to.
            while (!File.Exists(Path.Combine(root, "BackEnd.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
            }
            // The most recently written RestServer.dll under any build folder is used, so the
            // newest build wins when Debug and Release outputs both exist.
            string dll = Directory.GetFiles(Path.Combine(root, "stubs", "RestServer", "bin"), "RestServer.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();

            Url = "http://127.0.0.1:" + FreePort();
            // SERVER_URL is set in this process, so the library code under test and any child
            // process started afterwards inherit it.
            Environment.SetEnvironmentVariable("SERVER_URL", Url);
            var start = new ProcessStartInfo("dotnet", "\"" + dll + "\" --urls " + Url)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            server = Process.Start(start);
            // Only standard output is kept; standard error is still read so the server cannot
            // stall on a full pipe.
            server.OutputDataReceived += (sender, e) => { lock (lines) { if (e.Data != null) lines.Add(e.Data); } };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            // Any HTTP answer, even an error status, shows the server is listening; a refused
            // connection surfaces from Wait as an AggregateException, and the check is retried.
            WaitFor(() =>
            {
                try
                {
                    Http.GetAsync(Url + "/api/carriers").Wait();
                    return true;
                }
                catch (AggregateException)
                {
                    return false;
                }
            }, "the server to start");
        }

        public void Dispose()
        {
            // Waiting after the kill makes sure the process has exited before the run goes on.
            server.Kill();
            server.WaitForExit();
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose an unused loopback port, which is read back from the
            // bound endpoint before the listener is released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            // The condition is checked before the deadline, so one that is already true returns at
            // once; otherwise it is polled every 100 ms, and the test fails with "Timed out
            // waiting for" plus what once the seconds have passed.
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "Timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The alerts that the server took, each as the line of JSON that it printed.
        /// </summary>
        public List<string> Alerts(string marker)
        {
            lock (lines)
            {
                // Alert lines are the ones that start with '{'; marker narrows them, and callers
                // pass a monitor id in quotes so that it matches as a whole JSON string.
                return lines.Where(line => line.StartsWith("{") && line.Contains(marker)).ToList();
            }
        }

        /// <summary>
        /// Opens the link that the server would have mailed: kind is "Verification" or "Password reset".
        /// </summary>
        public void OpenLink(string kind, string email)
        {
            // The server prints lines of the form "<kind> link for <email>: <url>", and the URL
            // after that prefix is requested.
            string prefix = kind + " link for " + email + ": ";
            string line = null;
            WaitFor(() =>
            {
                lock (lines)
                {
                    // The latest matching line is used, so a newer link for the same address wins
                    // over an earlier one.
                    line = lines.LastOrDefault(l => l.StartsWith(prefix));
                }
                return line != null;
            }, prefix);
            Assert.True(Http.GetAsync(line.Substring(prefix.Length)).Result.IsSuccessStatusCode);
        }

        /// <summary>
        /// A CustomerManager as the programs get it, over a new, empty data folder.
        /// </summary>
        public CustomerManager NewManager()
        {
            // The shared instance is dropped first, so the next Instance is built after
            // WAVE2CLOUD_DATA_PATH points at the new folder.
            CustomerManager.DisposeInstance();
            string folder = Path.Combine(Path.GetTempPath(), "wave2cloud-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("WAVE2CLOUD_DATA_PATH", folder);
            return CustomerManager.Instance;
        }

        public static ICustomer Customer(string email, string password = PASSWORD)
        {
            ICustomer customer = DataFactory.CreateCustomer();
            customer.email = email;
            // The password is stored as EncryptStringAES produces it from the email, the form in
            // which Signup and Login take it here.
            customer.password = StringUtils.EncryptStringAES(password, email);
            return customer;
        }

        public static string NewEmail()
        {
            // Eight hex characters of a new GUID give each test its own address, so signups on the
            // shared server do not clash.
            return Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        }

        /// <summary>
        /// Signs a new customer up, verifies the email and logs in, on a new data folder.
        /// </summary>
        public async Task<CustomerManager> SignedIn(string email)
        {
            CustomerManager manager = NewManager();
            Assert.True(await manager.Signup(Customer(email)));
            // The verification link is opened between Signup and Login because the flow needs a
            // verified email before Login succeeds.
            OpenLink("Verification", email);
            Assert.True(await manager.Login(Customer(email)));
            return manager;
        }

        public async Task<IMonitor> CreateMonitor(CustomerManager manager, bool upload, params int[] alertTypes)
        {
            IMonitor monitor = DataFactory.CreateMonitor();
            monitor.enableUploadData = upload;
            // alertTypes pick the sound types the monitor takes; tests later match alerts by the
            // id of the returned monitor.
            monitor.enabledAlertTypes.AddRange(alertTypes);
            monitor.phone = "5551234";
            return await manager.CreateOrUpdateMonitor(monitor);
        }
    }

    /// <summary>
    /// Test classes marked with the "Server" collection share one ServerFixture, so the server
    /// starts once per run.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}

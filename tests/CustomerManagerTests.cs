/*
 * Runs CustomerManager and AlertManager against the server that ServerFixture reaches, signing
 * each test up under a NewEmail. CustomerManager is reached through Instance. DisposeInstance
 * followed by Instance gives a rebuilt manager, and the tests use that to check what it reloads
 * from configs.json in the Wave2Cloud data folder. Errors gathers the codes sent to OnError in the
 * order they arrive. Several tests compare that whole sequence, so reordering their calls changes
 * the expected list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrilaVan.Data;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, not in parallel. These tests need
    /// that because they share the manager instance, configs.json and the server's accounts.
    /// </summary>
    [Collection("Server")]
    public class CustomerManagerTests
    {
        private readonly ServerFixture server;

        public CustomerManagerTests(ServerFixture fixture)
        {
            server = fixture;
        }

        /// <summary>
        /// Subscribes before the calls under test and hands back the live list, so codes raised
        /// later, even from background work, keep landing in it. The handler is never detached
        /// here.
        /// </summary>
        private static List<string> Errors(CustomerManager manager)
        {
            var codes = new List<string>();
            manager.OnError += (code, message) => codes.Add(code);
            return codes;
        }

        [Fact]
        public async Task SignsUpVerifiesAndLogsIn()
        {
            string email = ServerFixture.NewEmail();
            CustomerManager manager = await server.SignedIn(email);

            Assert.NotEmpty(manager.AccessToken);
            Assert.Equal(email, manager.Customer.email);
        }

        [Fact]
        public async Task LogsInAgainFromConfigsJson()
        {
            string email = ServerFixture.NewEmail();
            await server.SignedIn(email);

            // A rebuilt manager must bring back the signed-in customer and log in with what it
            // kept. EnsureLogin must then keep the token it already has, not fetch a new one.
            CustomerManager.DisposeInstance();
            CustomerManager manager = CustomerManager.Instance;
            Assert.Equal(email, manager.Customer.email);
            Assert.True(await manager.Login());
            string token = manager.AccessToken;
            Assert.True(await manager.EnsureLogin());
            Assert.Equal(token, manager.AccessToken);

            // After a second rebuild, EnsureLogin on its own must end with a token.
            CustomerManager.DisposeInstance();
            manager = CustomerManager.Instance;
            Assert.True(await manager.EnsureLogin());
            Assert.NotEmpty(manager.AccessToken);

            // A configs.json that can't be read fails every call, never handing on a manager half made.
            File.WriteAllText(Path.Combine(BrilaVan.Utils.StringUtils.Wave2CloudDataPath(), "configs.json"), "not json");
            CustomerManager.DisposeInstance();
            Assert.ThrowsAny<Exception>(() => CustomerManager.Instance);
            Assert.ThrowsAny<Exception>(() => CustomerManager.Instance);
        }

        [Fact]
        public async Task LogsOut()
        {
            CustomerManager manager = await server.SignedIn(ServerFixture.NewEmail());
            string token = manager.AccessToken;

            // Besides clearing the manager's token, the old token must be dead on the server. Any
            // call that needs a login, here the carriers list, answers 401 with it.
            Assert.True(await manager.Logout());

            Assert.Equal("", manager.AccessToken);
            var answer = await server.Http.GetAsync(server.Url + "/api/carriers?access_token=" + token);
            Assert.Equal(401, (int)answer.StatusCode);
        }

        [Fact]
        public async Task ResetsAndSetsThePassword()
        {
            string email = ServerFixture.NewEmail();
            CustomerManager manager = await server.SignedIn(email);
            var errors = Errors(manager);

            // A reset request blanks the password the manager holds. A new password is refused
            // with SET_PASSWORD_FAILED, the only error so far, until the reset link is opened.
            Assert.True(await manager.ResetPassword(ServerFixture.Customer(email)));
            Assert.Equal("", manager.Customer.password);
            Assert.False(await manager.SetPassword(ServerFixture.Customer(email, "new secret")));
            Assert.Equal(new[] { "SET_PASSWORD_FAILED" }, errors);

            // Stands in for the customer opening the reset link for this email, after which
            // SetPassword succeeds.
            server.OpenLink("Password reset", email);
            Assert.True(await manager.SetPassword(ServerFixture.Customer(email, "new secret")));

            Assert.True(await manager.Login(ServerFixture.Customer(email, "new secret")));
            Assert.False(await manager.Login(ServerFixture.Customer(email)));
        }

        [Fact]
        public async Task CreatesUpdatesAndReadsBackAMonitor()
        {
            CustomerManager manager = await server.SignedIn(ServerFixture.NewEmail());

            // Uploads enabled and alert types 1 and 5, which every read below expects back
            // unchanged.
            IMonitor created = await server.CreateMonitor(manager, true, 1, 5);
            Assert.False(string.IsNullOrEmpty(created.id));

            created.phone = "5559876";
            created.carrierId = "c3";
            created.enabledObjectTypes.Add(1);
            // Saving a monitor that already has an id must update it. GetMonitor then returns the
            // same id with the new phone, carrier and object type.
            Assert.NotNull(await manager.CreateOrUpdateMonitor(created));

            IMonitor read = await manager.GetMonitor();
            Assert.Equal(created.id, read.id);
            Assert.Equal("5559876", read.phone);
            Assert.Equal("c3", read.carrierId);
            Assert.True(read.enableUploadData);
            Assert.Equal(new[] { 1, 5 }, read.enabledAlertTypes);
            Assert.Equal(new[] { 1 }, read.enabledObjectTypes);

            // The rebuilt manager's Monitor must hold the same id, upload flag and type lists, so
            // these survive a rebuild.
            CustomerManager.DisposeInstance();
            IMonitorConfig kept = CustomerManager.Instance.Monitor;
            Assert.Equal(created.id, kept.id);
            Assert.True(kept.enableUploadData);
            Assert.Equal(new[] { 1, 5 }, kept.enabledAlertTypes);
            Assert.Equal(new[] { 1 }, kept.enabledObjectTypes);
        }

        [Fact]
        public async Task ReadsAlertTypesAndCarriers()
        {
            CustomerManager manager = await server.SignedIn(ServerFixture.NewEmail());

            List<IAlertType> sounds = await manager.GetAlertTypes("alerttypes");
            // These values follow the rows in the server's lists.json: type 1 active with 5 as its
            // similar type, and at least one advanced type.
            IAlertType glass = sounds.Single(type => type.typeId == 1);
            Assert.True(glass.active);
            Assert.Equal(new[] { 5 }, glass.similarTypes);
            Assert.Contains(sounds, type => type.advanced);
            Assert.NotEmpty(await manager.GetAlertTypes("objecttypes"));

            List<ICarrier> carriers = await manager.GetCarriers();
            // The carriers must span exactly two countries, and each one's email must contain
            // "number".
            Assert.Equal(new[] { "Canada", "USA" }, carriers.Select(carrier => carrier.country).Distinct().OrderBy(c => c));
            Assert.All(carriers, carrier => Assert.Contains("number", carrier.email));
        }

        [Fact]
        public async Task AlertReachesTheServerWithItsFileOnlyWhenTheMonitorEnablesOneOfItsTypes()
        {
            CustomerManager manager = await server.SignedIn(ServerFixture.NewEmail());
            // Only alert type 3 is enabled, with uploads on, so the audio file should travel with
            // the accepted alert.
            IMonitor monitor = await server.CreateMonitor(manager, true, 3);
            File.WriteAllText(Path.Combine(BrilaVan.Utils.StringUtils.Wave2CloudDataPath(), "bark.wav"), "RIFF bark");
            var alertManager = new AlertManager();

            // The score reads the same where the machine's culture writes decimals with a comma.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            // soiId 4 is not enabled on the monitor, so this alert must never reach the server,
            // while the soiId 3 one must. The suffix on the monitor id in soiName tells the two
            // apart when the server's alerts are searched.
            alertManager.ReceiveAlertData("EVENT_RESULT:1,soiId:4,soiName:" + monitor.id + "-dropped,score:0.9,audio:bark.wav");
            alertManager.ReceiveAlertData("EVENT_RESULT:1,soiId:3,soiName:" + monitor.id + "-taken,score:0.9,audio:bark.wav");
            Thread.CurrentThread.CurrentCulture = culture;

            // The alert reaches the server after ReceiveAlertData returns, so the test polls for
            // it instead of checking at once.
            ServerFixture.WaitFor(() => server.Alerts(monitor.id + "-taken").Count == 1, "the alert");
            Assert.Empty(server.Alerts(monitor.id + "-dropped"));
            dynamic alert = System.Web.Helpers.Json.Decode(server.Alerts(monitor.id + "-taken")[0]);
            Assert.Equal(monitor.id, (string)alert.monitorId);
            // Under de-DE a culture-bound parse of "0.9" reads the dot as a group separator and
            // gives 9, so 0.9 here shows the score was parsed culture-free.
            Assert.Equal(0.9, (double)alert.soundOfInterests[0].score);
            // The URL points at the copy uploaded to the customer's container. Downloading needs
            // the token, and the body must equal what was written to bark.wav.
            string file = await server.Http.GetStringAsync((string)alert.audioUrl + "?access_token=" + manager.AccessToken);
            Assert.Equal("RIFF bark", file);
        }

        [Fact]
        public async Task FailuresReachOnErrorWithTheirCodes()
        {
            string email = ServerFixture.NewEmail();
            CustomerManager manager = server.NewManager();
            var errors = Errors(manager);

            // With no login, both calls give an empty or null result and each raises NOT_LOGIN.
            Assert.Empty(await manager.GetCarriers());
            Assert.Null(await manager.GetMonitor());
            Assert.True(await manager.Signup(ServerFixture.Customer(email)));
            // The same email again maps the server's refusal to SIGNUP_FAILED_EMAIL_EXIST. The
            // login that follows fails as unverified until the verification link is opened.
            Assert.False(await manager.Signup(ServerFixture.Customer(email)));
            Assert.False(await manager.Login(ServerFixture.Customer(email)));
            server.OpenLink("Verification", email);
            Assert.False(await manager.Login(ServerFixture.Customer(email, "wrong")));
            Assert.Equal(new[] { "NOT_LOGIN", "NOT_LOGIN", "SIGNUP_FAILED_EMAIL_EXIST", "LOGIN_FAILED_EMAIL_NOT_VERIFIED", "LOGIN_FAILED" }, errors);

            // The services behind the account: the server refuses, and each says so with its own code.
            errors.Clear();
            Assert.True(await manager.Login(ServerFixture.Customer(email)));
            // A monitor must exist for the alert below to be sent. It is made with uploads off.
            await server.CreateMonitor(manager, false, 3);
            IMonitor unknown = DataFactory.CreateMonitor();
            unknown.id = "no-such-monitor";
            // An id the server does not know gives a 404, reported as MONITOR_SAVE_FAILED.
            Assert.Null(await manager.CreateOrUpdateMonitor(unknown));
            Assert.Empty(await manager.GetAlertTypes("no-such-types"));
            // Logs out on the server directly, so the manager still holds a token the server now
            // rejects. The carriers call and the alert's post both fail with 401.
            await server.Http.PostAsync(server.Url + "/api/customers/logout?access_token=" + manager.AccessToken, null);
            Assert.Empty(await manager.GetCarriers());
            new AlertManager().ReceiveAlertData("EVENT_RESULT:1,soiId:3,audio:bark.wav");
            // The alert fails in the background after the three awaited calls. The test waits for
            // a fourth code, so ALERT_SAVE_FAILED comes last.
            ServerFixture.WaitFor(() => errors.Count == 4, "the alert's error");
            Assert.Equal(new[] { "MONITOR_SAVE_FAILED", "ALERT_TYPE_RETRIEVE_FAILED", "CARRIER_RETRIEVE_FAILED", "ALERT_SAVE_FAILED" }, errors);
        }
    }
}

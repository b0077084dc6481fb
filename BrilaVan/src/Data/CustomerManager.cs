/*
 * Keeps one process-wide customer session: the stored login and monitor settings, plus calls to
 * the REST customer, monitor, alert-type, carrier and alert services. The first read of Instance
 * builds the manager and runs Initialize, which loads configs.json into a CustomerData and builds
 * the service manager. Initialize also routes the services' OnError events into OnServiceError,
 * which raises this class's OnError and logs. Login methods set authData, which most service calls
 * require. Sign-up, password, login and monitor changes are written back by SaveData, which
 * rewrites the whole file. DisposeInstance disposes the service manager and clears the singleton,
 * so the next Instance read reloads the file.
 */
using BrilaVan.Logger;
using BrilaVan.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Web.Helpers;

namespace BrilaVan.Data
{
    public class CustomerManager : IDisposable
    {
        /// <summary>
        /// Besides logging, this static object is the lock that guards creation of the singleton.
        /// </summary>
        private static readonly ILogger log = LoggerFactory.Create("CustomerManager");

        private const String JSON_CONFIG_FILE = "configs.json";

        private Rest.ServiceManager serviceManager;
        private AuthenticateData authData;

        /// <summary>
        /// Volatile so that a thread taking the lock-free check in Instance sees the field only
        /// after another thread has fully assigned it.
        /// </summary>
        private static volatile CustomerManager instance;

        public static CustomerManager Instance
        {
            get
            {
                // Double-checked creation: the outer check avoids taking the lock once the manager
                // exists, and the inner check stops a second thread that waited on the lock from
                // building another one.
                if (instance == null)
                {
                    lock (log)
                    {
                        if (instance == null)
                        {
                            // Handed on only once initialized, so no caller gets a manager half made.
                            var created = new CustomerManager();
                            created.Initialize();
                            instance = created;
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// After this call, the next Instance read builds a new manager, which reads configs.json
        /// again and creates new services.
        /// </summary>
        public static void DisposeInstance()
        {
            if (instance != null)
            {
                instance.Dispose();
                instance = null;
            }
        }

        /// <summary>
        /// Starts with empty customer and monitor configs, so Monitor and Customer are never null,
        /// even when no config file exists.
        /// </summary>
        private CustomerData customerData = new CustomerData();

        private CustomerManager()
        {
        }

        public void Dispose()
        {
            // serviceManager is set only by Initialize, which Instance always runs before handing
            // out the manager.
            serviceManager.Dispose();
        }

        public IMonitorConfig Monitor
        {
            get
            {
                return this.customerData.monitor;
            }
        }

        public ICustomerConfig Customer
        {
            get
            {
                return this.customerData.customer;
            }
        }

        /// <summary>
        /// Gives an empty string, not null, when no login has succeeded.
        /// </summary>
        public String AccessToken
        {
            get
            {
                if (authData == null)
                {
                    return "";
                }
                return authData.AccessToken;
            }
        }

        /// <summary>
        /// OnServiceError has this same shape and is also subscribed to each service's OnError, so
        /// server-side and local failures reach listeners the same way.
        /// </summary>
        public delegate void ErrorListener(String errorCode, String errorMessage);
        public event ErrorListener OnError;

        /// <summary>
        /// The data saved to configs.json: the customer's email and password and the monitor's
        /// settings.
        /// </summary>
        class CustomerData
        {
            public ICustomerConfig customer;
            public IMonitorConfig monitor;

            public CustomerData()
            {
                this.customer = new CustomerConfig();
                this.monitor = new MonitorConfig();
            }

            /// <summary>
            /// Copies only the sections present in the decoded JSON; a missing customer or monitor
            /// section leaves the current values as they are.
            /// </summary>
            public void FromJson(dynamic data)
            {
                if (data.customer != null)
                {
                    this.customer.email = data.customer.email;
                    this.customer.password = data.customer.password;
                }

                if (data.monitor != null)
                {
                    this.monitor.id = data.monitor.id;

                    // A missing or null flag counts as false, so uploads stay off unless the file
                    // says true.
                    this.monitor.enableUploadData = data.monitor.enableUploadData != null && data.monitor.enableUploadData;

                    // Items are added to the existing lists, not swapped in. For example,
                    // ["a","b"] in the file adds "a" then "b" to whatever the list already holds.
                    if (data.monitor.enabledAlertTypes != null)
                    {
                        int count = 0;
                        while (count < data.monitor.enabledAlertTypes.Length)
                        {
                            this.monitor.enabledAlertTypes.Add(data.monitor.enabledAlertTypes[count]);
                            ++count;
                        }
                    }

                    if(data.monitor.enabledObjectTypes != null)
                    {
                        int count = 0;
                        while (count < data.monitor.enabledObjectTypes.Length)
                        {
                            this.monitor.enabledObjectTypes.Add(data.monitor.enabledObjectTypes[count]);
                            ++count;
                        }
                    }
                }
            }

            /// <summary>
            /// Encodes the whole object, so its customer and monitor fields become the "customer"
            /// and "monitor" keys that FromJson reads back.
            /// </summary>
            public String ToJson()
            {
                return Json.Encode(this);
            }
        }

        /// <summary>
        /// These service accessors read serviceManager, so they only work once Initialize has run.
        /// </summary>
        private Rest.CustomerService customerService
        {
            get
            {
                return this.serviceManager.customerService;
            }
        }

        private Rest.MonitorService monitorService
        {
            get
            {
                return this.serviceManager.monitorService;
            }
        }

        private Rest.AlertTypeService alertTypeService
        {
            get
            {
                return this.serviceManager.alertTypeService;
            }
        }

        private Rest.AlertService alertService
        {
            get
            {
                return this.serviceManager.alertService;
            }
        }

        private Rest.BillingInfoService billingInfoService
        {
            get
            {
                return this.serviceManager.billingInfoService;
            }
        }

        private Rest.CarrierService carrierService
        {
            get
            {
                return this.serviceManager.carrierService;
            }
        }

        public async Task<bool> Signup(ICustomer customer)
        {
            // Clears any earlier session first; a new sign-up never leaves the previous token in
            // use.
            this.authData = null;
            try
            {
                var result = await customerService.Signup(customer);
                if (result)
                {
                    this.customerData.customer = new CustomerConfig(customer.email, customer.password);
                    // The result now depends on the save. A failed file write throws into the
                    // catch below and is reported as SERVER_CONNECTION_EXCEPTION.
                    result = await this.SaveData();
                }
                return result;
            }
            catch (Exception err)
            {
                OnServiceError("SERVER_CONNECTION_EXCEPTION", "Failed to sign up: " + err.Message);
                return false;
            }
        }

        public async Task<bool> Login(ICustomer customer)
        {
            try
            {
                // authData is replaced even when the service returns null, so a failed login also
                // ends the old session.
                this.authData = await customerService.Login(customer);

                if (this.authData == null)
                    return false;

                // The file is rewritten only when the credentials differ from the stored ones;
                // otherwise the login returns true with no write.
                if (this.customerData.customer.email != customer.email ||
                    this.customerData.customer.password != customer.password)
                {
                    this.customerData.customer.email = customer.email;
                    this.customerData.customer.password = customer.password;
                    return await this.SaveData();
                }

                return true;
            }
            catch (Exception err)
            {
                OnServiceError("SERVER_CONNECTION_EXCEPTION", "Failed to login: " + err.Message);
                return false;
            }
        }

        public async Task<bool> Login()
        {
            try
            {
                // Uses the stored credentials. After ResetPassword the stored password is empty,
                // so this reports NOT_SIGNUP until SetPassword stores a new one.
                if (String.IsNullOrEmpty(this.customerData.customer.email) ||
                    String.IsNullOrEmpty(this.customerData.customer.password))
                {
                    OnServiceError("NOT_SIGNUP", "email account is not configured yet");
                    return false;
                }

                this.authData = await customerService.Login(this.customerData.customer);

                if (this.authData != null)
                {
                    log.Info(this.customerData.customer.email + " login successfully");
                    return true;
                }

                log.Warn(this.customerData.customer.email + " failed to login");
                return false;
            }
            catch (Exception err)
            {
                OnServiceError("SERVER_CONNECTION_EXCEPTION", "Failed to login: " + err.Message);
                return false;
            }
        }

        public async Task<bool> Logout()
        {
            try
            {
                // The token is dropped only after the server confirms the logout; on a refused
                // logout, authData and its token stay in place.
                if (this.authData != null)
                {
                    bool ret = await customerService.Logout(this.authData.AccessToken);
                    if (ret)
                    {
                        this.authData = null;
                        log.Info(this.customerData.customer.email + " logout successfully");
                        return ret;
                    }
                    OnServiceError("LOGOUT_FAILED", "Failed to logout");
                    return false;
                }
                OnServiceError("NOT_LOGIN", "Failed to logout: not login yet.");
                return false;
            }
            catch (Exception err)
            {
                OnServiceError("SERVER_CONNECTION_EXCEPTION", "Failed to logout: " + err.Message);
                return false;
            }
        }

        /// <summary>
        /// Reuses the current token unless it is about to expire; with no session at all it logs in
        /// with the stored credentials.
        /// </summary>
        public async Task<bool> EnsureLogin()
        {
            if (this.authData == null)
                return await this.Login();

            if (!this.authData.IsExpiring())
                return true;
            
            // The logout result is ignored, so a refused logout still raises OnError and is
            // followed by a fresh login.
            await this.Logout();
            return await this.Login();
        }

        public async Task<bool> ResetPassword(ICustomer customer)
        {
            try
            {
                bool result = await customerService.ResetPassword(customer);
                if (result)
                {
                    // The password is stored as empty, which blocks the stored-credential Login
                    // until SetPassword succeeds.
                    this.customerData.customer = new CustomerConfig(customer.email, "");
                    result = await this.SaveData();
                }
                return result;
            }
            catch (Exception err)
            {
                OnServiceError("SERVER_CONNECTION_EXCEPTION", "Failed to reset password: " + err.Message);
                return false;
            }
        }

        public async Task<bool> SetPassword(ICustomer customer)
        {
            try
            {
                bool result = await customerService.SetPassword(customer);
                if (result)
                {
                    this.customerData.customer = new CustomerConfig(customer.email, customer.password);
                    // Stores the new password so that Login() and EnsureLogin can use it.
                    result = await this.SaveData();
                }
                return result;
            }
            catch (Exception err)
            {
                OnServiceError("SERVER_CONNECTION_EXCEPTION", "Failed to reset password: " + err.Message);
                return false;
            }
        }

        public async Task<IMonitor> CreateOrUpdateMonitor(IMonitor monitor)
        {
            try
            {
                if (this.authData == null)
                {
                    OnServiceError("NOT_LOGIN", "Must login to create your monitor");
                    return null;
                }

                // An empty id means the monitor has not been created on the server yet, so it is
                // created; otherwise it is updated.
                if (String.IsNullOrEmpty(monitor.id))
                {
                    var monitorId = await monitorService.Create(monitor, this.authData.AccessToken);
                    // Local settings are saved only when the server returns an id. The caller's
                    // monitor still gets whatever id came back, including an empty one, and is
                    // returned either way.
                    if (!String.IsNullOrEmpty(monitorId))
                    {
                        this.customerData.monitor.id = monitorId;
                        this.customerData.monitor.enableUploadData = monitor.enableUploadData;
                        this.customerData.monitor.enabledAlertTypes = monitor.enabledAlertTypes;
                        this.customerData.monitor.enabledObjectTypes = monitor.enabledObjectTypes;
                        await this.SaveData();
                    }
                    monitor.id = monitorId;
                    return monitor;
                }
                else if (await monitorService.Update(monitor, this.authData.AccessToken))
                {
                    this.customerData.monitor.enableUploadData = monitor.enableUploadData;
                    this.customerData.monitor.enabledAlertTypes = monitor.enabledAlertTypes;
                    this.customerData.monitor.enabledObjectTypes = monitor.enabledObjectTypes;
                    // The SaveData result is not checked here; a write failure throws into the
                    // catch below.
                    await this.SaveData();
                    return monitor;
                }
                return null;
            }
            catch (Exception err)
            {
                OnServiceError("SERVER_CONNECTION_EXCEPTION", err.Message);
                return null;
            }
        }

        public async Task<IMonitor> GetMonitor()
        {
            if (this.authData == null)
            {
                OnServiceError("NOT_LOGIN", "Must login to get your monitor");
                return null;
            }

            // With no saved monitor id, nothing is fetched; a new Monitor is built locally for the
            // stored email, ready to pass to CreateOrUpdateMonitor.
            if (String.IsNullOrEmpty(this.customerData.monitor.id))
            {
                return new Monitor(this.customerData.customer.email);
            }

            try
            {
                return await monitorService.GetMonitor(this.customerData.monitor.id, this.authData.AccessToken);
            }
            catch (Exception err)
            {
                OnServiceError("SERVER_CONNECTION_EXCEPTION", err.Message);
                return null;
            }
        }

        public async Task<List<IAlertType>> GetAlertTypes(String category)
        {
            if (this.authData == null)
            {
                OnServiceError("NOT_LOGIN", "Must login to get alert types");
                // Being logged out gives an empty list, but a failed request below gives null, so
                // callers must handle both.
                return new List<IAlertType>(); // return empty list rather than null
            }

            try
            {
                return await alertTypeService.GetAlertTypes(category, this.authData.AccessToken);
            }
            catch (Exception err)
            {
                OnServiceError("SERVER_CONNECTION_EXCEPTION", err.Message);
                return null;
            }
        }

        public async Task<List<ICarrier>> GetCarriers()
        {
            if (this.authData == null)
            {
                OnServiceError("NOT_LOGIN", "Must login to get carriers");
                // Same split as GetAlertTypes: empty list when logged out, null when the request
                // throws.
                return new List<ICarrier>(); // return empty list rather than null
            }

            try
            {
                return await carrierService.GetCarriers(this.authData.AccessToken);
            }
            catch (Exception err)
            {
                OnServiceError("SERVER_CONNECTION_EXCEPTION", err.Message);
                return null;
            }
        }

        public async Task<bool> PostAlert(IAlert alert, Dictionary<String, String> alertFileData)
        {
            try
            {
                // The alert is stamped with the locally saved monitor id, which is empty until
                // CreateOrUpdateMonitor has created one.
                alert.monitorId = this.Monitor.id;
                if (!this.Monitor.enableUploadData)
                {
                    // This empties the caller's own dictionary, so with uploads off the service
                    // gets no file data and the caller's entries are gone afterward.
                    alertFileData.Clear();
                }
                return await alertService.Create(alert, alertFileData, this.authData.AccessToken, this.authData.UserId);
            }
            catch (Exception err)
            {
                // Failures here are only logged; OnError is not raised, unlike the other service
                // calls.
                log.Warn("Failed to post alert message: " + err.Message);
                return false;
            }
        }

        void Initialize()
        {
            // The config lives under the directory from StringUtils.Wave2CloudDataPath(); SaveData
            // writes to the same path.
            string jsonConfigPath = Path.Combine(StringUtils.Wave2CloudDataPath(), JSON_CONFIG_FILE);

            // With no file, the defaults from the CustomerData constructor stay in place.
            if (File.Exists(jsonConfigPath))
            {
                using (FileStream fileStream = File.Open(jsonConfigPath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        var data = Json.Decode(reader.ReadToEnd());
                        // The config is loaded before the services are built, so a decode failure
                        // throws out of Instance before any service exists.
                        this.customerData.FromJson(data);
                    }
                }
            }

            this.serviceManager = new Rest.ServiceManager();
            // Each service's errors are forwarded through OnServiceError so that listeners on
            // OnError hear about them.
            this.customerService.OnError += OnServiceError;
            this.monitorService.OnError += OnServiceError;
            this.alertTypeService.OnError += OnServiceError;
            this.carrierService.OnError += OnServiceError;
            this.alertService.OnError += OnServiceError;
        }

        private void OnServiceError(String errorCode, String error)
        {
            // Listeners are optional; the warning is logged whether or not any are attached.
            OnError?.Invoke(errorCode, error);
            log.Warn(error);
        }

        private async Task<bool> SaveData()
        {
            string jsonConfigPath = Path.Combine(StringUtils.Wave2CloudDataPath(), JSON_CONFIG_FILE);

            // FileMode.Create truncates an existing file, so each save replaces the whole config,
            // password included.
            using (FileStream fileStream = File.Open(jsonConfigPath, FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter writer = new StreamWriter(fileStream))
                {
                    await writer.WriteAsync(this.customerData.ToJson());
                }
            }
            // Returns true whenever no exception is thrown; a write failure throws to the caller
            // instead of returning false.
            return true;
        }
    }
}

/*
 * Signs the user in or requests a password reset. Initialize stores the manager and listener,
 * subscribes to the manager's errors, and fills the email binding and password box from the
 * manager's customer. OnActivate rebuilds the bound customer from the manager. OnOk and OnReset
 * validate the input, call Login or ResetPassword, and on success clear the error and ask the
 * listener to move to SETTINGS or RESET_PASSWORD. Errors coded LOGIN_FAILED_EMAIL_NOT_VERIFIED go
 * to the listener; all others are shown in this tab.
 */
namespace SydaLorConfigurator.Components
{
    using BrilaVan.Data;
    using SydaLorConfigurator.Utils;
    using SydaLorConfigurator.Observables;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    public partial class LoginControl : UserControl, ITabControl
    {
        private CustomerManager customerManager_;
        private ITabControlListener listener_;
        private CustomerObservable customer_ = new CustomerObservable();

        public LoginControl()
        {
            InitializeComponent();
            IDC_TEXT_EMAIL.DataContext = customer_;
        }

        public void Initialize(CustomerManager customerManager, ITabControlListener listener)
        {
            customerManager_ = customerManager;
            listener_ = listener;

            customerManager_.OnError += OnError;
            // customer_ wraps an object that DataFactory.CreateCustomer builds from the manager's
            // customer, and the email box edits that object.
            customer_.Data = DataFactory.CreateCustomer(customerManager.Customer);
            IDC_TEXT_EMAIL.DataContext = customer_;
            // The password box is prefilled only when the manager's customer has a non-empty
            // password.
            if (!string.IsNullOrEmpty(customerManager.Customer.password))
            {
                IDC_TEXT_PASSWORD.Password = customerManager.Customer.password;
            }
        }

        public async Task<bool> OnActivate(TabState state)
        {
            customer_.Data = DataFactory.CreateCustomer(customerManager_.Customer);
            customer_.NotifyAllPropertyChanges();
            // Always yields true, after running a trivial task.
            return await Task.Run(() =>
            {
                return true;
            });
        }

        private async void OnOk(object sender, RoutedEventArgs e)
        {
            if (await Login())
            {
                ShowError("");
                listener_.OnOk(TabState.SETTINGS);
            }
        }

        private async void OnReset(object sender, RoutedEventArgs e)
        {
            if (await ResetPassword())
            {
                ShowError("");
                listener_.OnOk(TabState.RESET_PASSWORD);
            }
        }

        private async Task<bool> Login()
        {
            if (string.IsNullOrEmpty(customer_.email))
            {
                ShowError("Please input email address");
                return false;
            }

            // Reads the length from SecurePassword, so the check does not turn the password into a
            // plain string.
            if (IDC_TEXT_PASSWORD.SecurePassword.Length == 0)
            {
                ShowError("Please input password");
                return false;
            }

            // The password is converted only after both checks pass, with the email passed as the
            // second argument to the conversion.
            customer_.password = StringUtils.SecureStringToString(IDC_TEXT_PASSWORD.SecurePassword, customer_.email);
            return await customerManager_.Login(customer_);
        }

        private async Task<bool> ResetPassword()
        {
            if (string.IsNullOrEmpty(customer_.email))
            {
                ShowError("Please input email address");
                return false;
            }

            return await customerManager_.ResetPassword(customer_);
        }

        private void OnError(string errorCode, string errorMessage)
        {
            var uiErrorMessage = ConvertErrorMessage(errorCode, errorMessage);

            // This code is handed to the listener instead of being shown here; every other error
            // is displayed in this tab.
            if ("LOGIN_FAILED_EMAIL_NOT_VERIFIED" == errorCode)
            {
                // Handle not verified email address error
                listener_.OnError(errorCode, uiErrorMessage);
            }
            else
            {
                ShowError(uiErrorMessage);
            }
        }

        public void ShowError(string error)
        {
            IDC_TEXT_BLOCK_ERROR.Text = error;
        }

        public string ConvertErrorMessage(string errorCode, string rawErrorMessage)
        {
            // The error code is ignored and the raw message is returned unchanged.
            return rawErrorMessage;
        }
    }
}

/*
 * Runs one wizard tab that signs up, logs in or sets a password for a customer through
 * CustomerManager. Initialize must run before any click or error event, since it supplies the
 * manager and listener that OnOk and OnError use. On OK the fields are checked and the password is
 * copied into the customer bound to the email box. The manager is then called, and on success the
 * listener gets the state the tab was activated with.
 */
using BrilaVan.Data;
using SydaLorConfigurator.Observables;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace SydaLorConfigurator.Components
{
    /// <summary>
    /// Interaction logic for SignupControl.xaml
    /// </summary>
    public partial class SignupControl : UserControl, ITabControl
    {
        public SignupControl()
        {
            InitializeComponent();
            // Gives the email box a data context from construction on; Initialize later rebinds it
            // to a new customer object.
            IDC_TEXT_EMAIL.DataContext = customer_;
        }

        public void Initialize(CustomerManager customerManager, ITabControlListener listener)
        {
            customerManager_ = customerManager;
            listener_ = listener;
            // Every SignupControl subscribes to the manager's shared OnError event; OnError shows
            // only the errors raised while this tab is active.
            customerManager_.OnError += OnError;

            customer_ = DataFactory.CreateCustomer(customerManager.Customer);
            // The rebind is needed because customer_ was just replaced, and the box would
            // otherwise keep editing the object made at field initialization.
            IDC_TEXT_EMAIL.DataContext = customer_;
        }

        public async Task<bool> OnActivate(TabState state)
        {
            state_ = state;
            // The button label follows the state, so a later SIGN_UP activation shows "Sign up" again.
            if (state == TabState.RESET_PASSWORD)
            {
                IDC_BUTTON_OK.Content = "Reset password";
            }
            else
            {
                IDC_BUTTON_OK.Content = "Sign up";
            }

            // Activation does no asynchronous work; the task always completes with true.
            return await Task.Run(() =>
            {
                return true;
            });
        }

        private async void OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            if (await Signup())
            {
                ShowError("");
                // The listener receives the state this tab was activated with, not a next state.
                listener_.OnOk(state_);
            }
        }

        private async Task<bool> Signup()
        {
            if (!ValidateFields())
            {
                return false;
            }

            if (state_ == TabState.SIGN_UP)
            {
                // try login in case this is old account
                if (await customerManager_.Login(customer_))
                {
                    return true;
                }
            }

            bool success = false;
            // Any state other than RESET_PASSWORD, LOG_IN included, takes the sign-up branch;
            // either way a successful call is followed by a login with the same customer.
            if (state_ == TabState.RESET_PASSWORD)
            {
                success = await customerManager_.SetPassword(customer_);
            }
            else
            {
                success = await customerManager_.Signup(customer_);
            }
                
            if (!success)
            {
                return false;
            }

            return await customerManager_.Login(customer_);
        }

        private bool ValidateFields()
        {
            if (String.IsNullOrEmpty(customer_.email))
            {
                ShowError("Please input email address");
                return false;
            }

            if (IDC_TEXT_PASSWORD.SecurePassword.Length == 0)
            {
                ShowError("Please input password");
                return false;
            }

            if (IDC_TEXT_PASSWORD2.SecurePassword.Length == 0)
            {
                ShowError("Please confirm password");
                return false;
            }

            // Unequal lengths fail here, before the content comparison, with the same message; for
            // example, entries of 3 and 4 characters give "Password not match".
            if (IDC_TEXT_PASSWORD.SecurePassword.Length != IDC_TEXT_PASSWORD2.SecurePassword.Length)
            {
                ShowError("Password not match");
                return false;
            }

            if (!Utils.StringUtils.AreEqualSecureStrings(IDC_TEXT_PASSWORD.SecurePassword, IDC_TEXT_PASSWORD2.SecurePassword))
            {
                ShowError("Password not match");
                return false;
            }

            // The password is set on the customer only after every check passes; the entered email
            // is passed as the second argument.
            customer_.password = Utils.StringUtils.SecureStringToString(IDC_TEXT_PASSWORD.SecurePassword, customer_.email);
            return true;
        }

        private void OnError(String errorCode, String errorMessage)
        {
            if (!listener_.IsActiveTab())
            {
                return;
            }

            string error = ConvertErrorMessage(errorCode, errorMessage);
            ShowError(error);
            // For an already registered email, the entered address is written into the manager's
            // own customer before the listener is told.
            if (errorCode == "SIGNUP_FAILED_EMAIL_EXIST")
            {
                customerManager_.Customer.email = customer_.email;
            }
            listener_.OnError(errorCode, error);

        }

        public void ShowError(string error)
        {
            IDC_TEXT_BLOCK_ERROR.Text = error;
        }

        public string ConvertErrorMessage(string errorCode, string rawErrorMessage)
        {
            // The error code is ignored, and the raw message is returned unchanged.
            return rawErrorMessage;
        }

        private CustomerManager customerManager_;
        private ITabControlListener listener_;

        private ICustomer customer_ = DataFactory.CreateCustomer();
        /// <summary>
        /// Until OnActivate runs, OnOk follows the sign-up path.
        /// </summary>
        private TabState state_ = TabState.SIGN_UP;
    }
}

using BrilaVan.Data;
using SydaLorConfigurator.Observables;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace SydaLorConfigurator.Components
{
    /// <summary>
    /// Interaction logic for VerificationControl.xaml
    /// </summary>
    public partial class VerificationControl : UserControl, ITabControl
    {
        public VerificationControl()
        {
            InitializeComponent();
        }

        public void Initialize(CustomerManager customerManager, ITabControlListener listener)
        {
            customerManager_ = customerManager;
            customerManager_.OnError += OnError;
            listener_ = listener;
        }

        public async Task<bool> OnActivate(TabState state)
        {
            state_ = state;
            if (state == TabState.RESET_PASSWORD)
            {
                IDC_TEXT_BLOCK_MESSAGE.Text = "Please check your email and click on the password reset link!";
            }
            // The call returns true at all times; the Task.Run exists only to fit the async
            // signature.
            return await Task.Run(() =>
            {
                return true;
            });
        }

        private async void OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            // After a reset request the new password is set next, so no login is tried. Otherwise this
            // login takes no customer argument, so it relies on the state already held by the
            // manager from the sign-up step.
            if (state_ == TabState.RESET_PASSWORD || await customerManager_.Login())
            {
                ShowError("");
                // A reset request goes on to set the password; a successful login moves the wizard to SETTINGS.
                listener_.OnOk(state_ == TabState.RESET_PASSWORD ? TabState.RESET_PASSWORD : TabState.SETTINGS);
            }
        }

        private void OnError(String errorCode, String errorMessage)
        {
            // Errors are shown only while the listener reports this tab as active, because the
            // manager's OnError event also fires for the other tabs.
            if (listener_.IsActiveTab())
            {
                ShowError(ConvertErrorMessage(errorCode, errorMessage));
            }
        }

        public void ShowError(string error)
        {
            IDC_TEXT_BLOCK_ERROR.Text = error;
        }

        public string ConvertErrorMessage(string errorCode, string rawErrorMessage)
        {
            return rawErrorMessage;
        }

        TabState state_ = TabState.VERIFY_EMAIL;
        private CustomerManager customerManager_;
        private ITabControlListener listener_;
    }
}

/*
 * Checks the login when this tab is activated. OnActivate awaits EnsureLogin on the manager; on
 * success it clears the error text and asks the listener to open the settings tab. Errors the
 * manager raises go to OnError, which shows them in the error text block. Initialize must run
 * before OnActivate, because OnActivate uses the manager and listener that Initialize stores.
 */
namespace SydaLorConfigurator.Components
{
    using Microsoft.Win32;
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using SydaLorConfigurator.Observables;
    using BrilaVan.Data;

    public partial class LoadingControl : UserControl, ITabControl
    {
        /// <summary>
        /// Stays null until Initialize is called.
        /// </summary>
        private CustomerManager customerManager_;
        private ITabControlListener listener_;

        public LoadingControl()
        {
            InitializeComponent();
        }

        public void Initialize(CustomerManager customerManager, ITabControlListener listener)
        {
            customerManager_ = customerManager;
            listener_ = listener;

            // Login failures arrive through this handler, not through the result of EnsureLogin.
            customerManager_.OnError += OnError;
        }

        public async Task<bool> OnActivate(TabState state)
        {
            // On success the settings tab opens at once; on failure this tab stays up showing
            // whatever error the handler received.
            var isLoggedIn = await customerManager_.EnsureLogin();
            if (isLoggedIn)
            {
                ShowError("");
                listener_.OnOk(TabState.SETTINGS);
            }
            return isLoggedIn;
        }

        /// <summary>
        /// There is no active-tab check here, so every error this manager raises is shown on this
        /// tab.
        /// </summary>
        private void OnError(string errorCode, string errorMessage)
        {
            var uiErrorMessage = ConvertErrorMessage(errorCode, errorMessage);
            ShowError(uiErrorMessage);
        }

        public void ShowError(string error)
        {
            IDC_TEXT_BLOCK_ERROR.Text = error;
        }

        /// <summary>
        /// Returns the raw message unchanged and ignores the error code.
        /// </summary>
        public string ConvertErrorMessage(string errorCode, string rawErrorMessage)
        {
            return rawErrorMessage;
        }
    }
}

/*
 * Starts the app by showing the configurator as a modal dialog over the shared customer manager.
 * On exit it logs out and disposes that manager, but only when an access token is held.
 */
using System;
using System.Windows;
using SydaLorConfigurator.Components;
using SydaLorConfigurator.Observables;
using BrilaVan.Data;

namespace SydaLorConfigurator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        CustomerManager customerManager;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            customerManager = CustomerManager.Instance;

            var configurator = new Configurator();
            configurator.Initialize(customerManager);
            configurator.Activate();
            // ShowDialog blocks here until the window closes, so startup returns only after the
            // whole flow has ended.
            configurator.ShowDialog();
        }

        private async void Application_Exit(object sender, ExitEventArgs e)
        {
            if (!string.IsNullOrEmpty(customerManager.AccessToken))
            {
                await customerManager.Logout();
                CustomerManager.DisposeInstance();
            }
        }
    }
}

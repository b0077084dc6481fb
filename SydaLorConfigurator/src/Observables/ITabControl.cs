/*
 * Defines the contract between wizard tabs and their host: the host initializes each tab with a
 * CustomerManager and a listener, activates it with a TabState, and receives OK and error
 * callbacks.
 */
using BrilaVan.Data;
using System;
using System.Threading.Tasks;

namespace SydaLorConfigurator.Observables
{
    public enum TabState
    {
        NONE,
        SIGN_UP,
        VERIFY_EMAIL,
        LOG_IN,
        RESET_PASSWORD,
        SETTINGS,
        FINISH
    }

    public interface ITabControlListener
    {
        bool IsActiveTab();
        void OnOk(TabState state);
        void OnError(String errorCode, String errorMessage);
    }

    public interface ITabControl
    {
        void Initialize(CustomerManager customerManager, ITabControlListener listener);

        Task<bool> OnActivate(TabState state);
        void ShowError(string error);
        string ConvertErrorMessage(string errorCode, string rawErrorMessage);
    }
}

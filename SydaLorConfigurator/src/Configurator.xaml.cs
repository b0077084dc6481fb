/*
 * Drives a tabbed account flow (loading, sign-up, login, verification, alerts) inside one window.
 * Initialize builds a TabController that keys each TabItem and its ITabControl by the tab's Name
 * and gives every control a listener bound to that name. It then picks the starting tab from the
 * stored customer's email and password. Controls report success or failure through their listener,
 * and the controller hides the reporting tab and activates the next one. OnClosing uses the
 * customer manager that Initialize stores, so Initialize must run before the window closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using BrilaVan.Data;
using SydaLorConfigurator.Components;
using SydaLorConfigurator.Observables;

namespace SydaLorConfigurator
{
    /// <summary>
    /// Interaction logic for Configurator.xaml
    /// </summary>
    public partial class Configurator : Window
    {
        /// <summary>
        /// These strings are the dictionary keys, so they must equal the Name of the TabItems
        /// registered below; a mismatch makes every lookup throw KeyNotFoundException.
        /// </summary>
        private const string TAB_SIGN_UP_NAME         = "TAB_SIGN_UP";
        private const string TAB_LOADING_NAME         = "TAB_LOADING";
        private const string TAB_LOGIN_NAME           = "TAB_LOGIN";
        private const string TAB_VERIFICATION_NAME    = "TAB_VERIFICATION";
        private const string TAB_ALERTS_NAME          = "TAB_ALERTS";

        private CustomerManager customerManager_;
        private TabController   tabController_;

        public Configurator()
        {
            InitializeComponent();
            Closing += OnClosing;
        }

        /// <summary>
        /// Being async void, the handler hands control back to WPF at the first pending await, so
        /// the window closes without waiting for Logout to finish.
        /// </summary>
        private async void OnClosing(object sender, CancelEventArgs e)
        {
            await customerManager_.Logout();
        }

        public void Initialize(CustomerManager customerManager)
        {
            customerManager_ = customerManager;

            InitializeTabController(customerManager);

            tabController_.OnFinished += () =>
            {
               Close();
            };

            tabController_.CollapseTab(TAB_LOGIN_NAME);        
            tabController_.CollapseTab(TAB_VERIFICATION_NAME);
            tabController_.CollapseTab(TAB_ALERTS_NAME);

            // Sign-up is chosen only when both email and password are empty; with a stored email
            // and an empty password, for example, the loading tab starts in LOG_IN state.
            if (string.IsNullOrEmpty(customerManager.Customer.email) && string.IsNullOrEmpty(customerManager.Customer.password))
            {
                tabController_.CollapseTab(TAB_LOADING_NAME);
                tabController_.SetActiveTab(TAB_SIGN_UP_NAME, TabState.SIGN_UP);
            }
            else
            {
                tabController_.CollapseTab(TAB_SIGN_UP_NAME);
                tabController_.SetActiveTab(TAB_LOADING_NAME, TabState.LOG_IN);
            }
        }

        /// <summary>
        /// Registration must come before any CollapseTab or SetActiveTab call, because those index
        /// the dictionary; registering two tabs with the same Name throws from Dictionary.Add.
        /// </summary>
        private void InitializeTabController(CustomerManager customerManager)
        {
            tabController_ = new TabController(customerManager);
            
            tabController_.RegisterTabItem(TAB_LOADING, CONTROL_LOADING);
            tabController_.RegisterTabItem(TAB_SIGN_UP, CONTROL_SIGN_UP);
            tabController_.RegisterTabItem(TAB_LOGIN, CONTROL_LOGIN);
            tabController_.RegisterTabItem(TAB_VERIFICATION, CONTROL_VERIFICATION);
            tabController_.RegisterTabItem(TAB_ALERTS, CONTROL_ALERTS);
        }

        private void OnTabItemChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors such as combo boxes, so only
            // single-item changes raised by a TabControl update the active id; the added item is
            // cast to TabItem.
            if (e != null && e.AddedItems.Count == 1)
            {
                if (e.Source is TabControl)
                {
                    tabController_.SetActiveTabId((TabItem) e.AddedItems[0]);
                }
            }
        }

        /// <summary>
        /// Owns the tab registry and the navigation rules: it activates tabs on request and
        /// receives each control's OK and error reports, keyed by tab name, through the listeners
        /// it hands out.
        /// </summary>
        private class TabController
        {
            private interface IControlItem
            {
                TabItem      Tab      { get; }
                ITabControl  Control  { get; }
            }

            private class ControlItem : IControlItem
            {
                public ControlItem(TabItem tab, ITabControl control)
                {
                    Tab = tab;
                    Control = control;
                }
                public TabItem     Tab     { get; }
                public ITabControl Control { get; }
            }

            public delegate void FinishedListener();
            public event FinishedListener OnFinished;

            /// <summary>
            /// Binds a control to its tab name, so the control can ask whether it is active and
            /// report results without knowing its own id.
            /// </summary>
            private class TabControlListener : ITabControlListener
            {
                public TabControlListener(TabController controller, string tabId)
                {
                    controller_ = controller;
                    tabId_ = tabId;
                }

                public bool IsActiveTab()
                {
                    return controller_.IsActiveTab(tabId_);
                }

                public void OnOk(TabState state)
                {
                    controller_.OnOk(tabId_, state);
                }

                public void OnError(string errorCode, string errorMessage)
                {
                    controller_.OnError(tabId_, errorCode, errorMessage);
                }

                private TabController controller_;
                private string tabId_;
            }

            private CustomerManager customerManager_;
            private Dictionary<string, IControlItem> tabs_ = new Dictionary<string, IControlItem>();
            /// <summary>
            /// Null until a tab becomes active; it is set both when SetActiveTab succeeds and when
            /// the user selects a tab, so it follows the visible selection.
            /// </summary>
            private string activeTabId_;

            public TabController(CustomerManager customerManager)
            {
                customerManager_ = customerManager;
            }

            public ITabControl RegisterTabItem(TabItem tab, ITabControl control)
            {
                tabs_.Add(tab.Name, new ControlItem(tab, control));
                // Each control is initialized during registration, before any tab is activated, so
                // the manager and listener are set by the time OnActivate is first called.
                control.Initialize(customerManager_, new TabControlListener(this, tab.Name));
                return control;
            }

            public ITabControl GetControl(string id)
            {
                return tabs_[id].Control;
            }

            public void SetVisibility(string id, Visibility visibility)
            {
                tabs_[id].Tab.Visibility = visibility;
            }

            public void CollapseTab(string id)
            {
                // Hidden keeps the tab's layout space, unlike Collapsed; the tab stays registered
                // and can be activated again, as the reset path does with sign-up.
                tabs_[id].Tab.Visibility = Visibility.Hidden;
            }

            /// <summary>
            /// The control decides through OnActivate whether it may become active; only on true is
            /// the tab selected, recorded and handed the message, which defaults to an empty
            /// string. Because this is async void, callers such as OnOk carry on before activation
            /// completes, and they have already hidden the previous tab, so on a refused activation
            /// that tab stays hidden.
            /// </summary>
            public async void SetActiveTab(string id, TabState state, string errorMessage = "")
            {
                if (await tabs_[id].Control.OnActivate(state))
                {
                    activeTabId_ = id;
                    tabs_[id].Tab.IsSelected = true;
                    tabs_[id].Control.ShowError(errorMessage);
                }
            }

            public bool IsActiveTab(string id)
            {
                return activeTabId_ == id;
            }

            public void SetActiveTabId(TabItem activeItem)
            {
                activeTabId_ = activeItem.Name;
            }

            /// <summary>
            /// Every successful auth step leads to the alerts tab; OK from alerts ends the dialog.
            /// A reset request leads from login to verification, and from there to sign-up, where the
            /// new password is set. OnFinished throws if no handler is attached.
            /// </summary>
            public void OnOk(string tabId, TabState state)
            {
                if (tabId == TAB_LOADING_NAME)
                {
                    CollapseTab(TAB_LOADING_NAME);
                    SetActiveTab(TAB_ALERTS_NAME, TabState.SETTINGS);
                }
                else if (tabId == TAB_SIGN_UP_NAME)
                {
                    CollapseTab(TAB_SIGN_UP_NAME);
                    SetActiveTab(TAB_ALERTS_NAME, TabState.SETTINGS);
                }
                else if (tabId == TAB_VERIFICATION_NAME)
                {
                    CollapseTab(TAB_VERIFICATION_NAME);
                    if (state == TabState.RESET_PASSWORD)
                    {
                        SetActiveTab(TAB_SIGN_UP_NAME, TabState.RESET_PASSWORD);
                    }
                    else
                    {
                        SetActiveTab(TAB_ALERTS_NAME, TabState.SETTINGS);
                    }
                }
                else if (tabId == TAB_LOGIN_NAME)
                {
                    CollapseTab(TAB_LOGIN_NAME);
                    if (state == TabState.RESET_PASSWORD)
                    {
                        SetActiveTab(TAB_VERIFICATION_NAME, TabState.RESET_PASSWORD);
                    }
                    else
                    {
                        SetActiveTab(TAB_ALERTS_NAME, TabState.SETTINGS);
                    }
                }
                else if (tabId == TAB_ALERTS_NAME)
                {
                    OnFinished();
                }
            }

            /// <summary>
            /// Only these two error codes change tabs; any other code, or an error from another
            /// tab, leaves the tabs as they are. The message goes to the next tab's ShowError: for
            /// example, sign-up reporting SIGNUP_FAILED_EMAIL_EXIST hides sign-up and opens login
            /// in LOG_IN state showing that message.
            /// </summary>
            public void OnError(string tabId, string errorCode, string errorMessage)
            {
                if (tabId == TAB_SIGN_UP_NAME)
                {
                    if ("SIGNUP_FAILED_EMAIL_EXIST" == errorCode)
                    {
                        CollapseTab(TAB_SIGN_UP_NAME);
                        SetActiveTab(TAB_LOGIN_NAME, TabState.LOG_IN, errorMessage);
                    }
                }
                else if (tabId == TAB_LOGIN_NAME)
                {
                    if ("LOGIN_FAILED_EMAIL_NOT_VERIFIED" == errorCode)
                    {
                        CollapseTab(TAB_LOGIN_NAME);
                        SetActiveTab(TAB_VERIFICATION_NAME, TabState.VERIFY_EMAIL, errorMessage);
                    }
                }
            }
        }
    }
}

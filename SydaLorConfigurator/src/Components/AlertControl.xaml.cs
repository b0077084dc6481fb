/*
 * Loads the monitor record, lets the user choose which sound and object alert types are on and
 * which country and carrier their phone uses, then saves the monitor and restarts the service.
 * OnActivate fetches the monitor and keeps earlier non-empty enabled-type lists from
 * customerManager_.Monitor. It feeds those lists into two AlertTypeDataSource instances and the
 * carrier list into CellPhoneDataSource, then binds each one to its part of the UI. OnOk checks
 * the inputs and SaveMonitor writes the selections back into monitor_ and sends it. On success the
 * service is restarted and the listener is told to move to FINISH.
 */
namespace SydaLorConfigurator.Components
{
    using BrilaVan.Data;
    using SydaLorConfigurator.Observables;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    public partial class AlertControl : UserControl, ITabControl
    {
        private CustomerManager customerManager_;
        private ITabControlListener listener_;

        /// <summary>
        /// The email text box and upload checkbox bind to this directly, and SaveMonitor fills its
        /// carrier, phone and type lists just before sending monitor_.Data.
        /// </summary>
        private MonitorObservable monitor_ = new MonitorObservable();

        // Sound alert types
        private AlertTypeDataSource AudioTypeDataSource_ = new AlertTypeDataSource("Use microphone to detect sounds", "alerttypes");

        // Object alert types
        private AlertTypeDataSource ObjectTypeDataSource_ = new AlertTypeDataSource("Use camera to detect objects", "objecttypes");

        // Cellphone data and carrier info
        private CellPhoneDataSource cellPhoneDataSource_ = new CellPhoneDataSource();

        /// <summary>
        /// Holds one category of alert types; a type listed in another type's similarTypes is never
        /// shown, and is switched on together with that parent when ids are collected.
        /// </summary>
        private class AlertTypeDataSource
        {
            /// <summary>
            /// Parent type id to its similar type ids, read by GetEnabledAlertTypeIds to expand
            /// each active parent into its children.
            /// </summary>
            private Dictionary<int, List<int>> similarTypeIdMap_ = new Dictionary<int, List<int>>();

            private List<IAlertType> alertTypes_ = new List<IAlertType>();

            public AlertTypeDataSource(string title, string category)
            {
                Title = title;
                Category = category;
            }

            public string Title
            {
                get;
                set;
            }

            // alerttypes or objecttypes
            public string Category
            {
                get;
                set;
            }

            /// <summary>
            /// Works in two passes: the first collects every id named as similar by any type, the
            /// second keeps only types not in that set. Example: type 1 with similarTypes [2,3]
            /// plus types 2 and 3 keeps only type 1, and with enabledAlertTypes [1] it is marked
            /// active.
            /// </summary>
            public void Initialize(List<IAlertType> alertTypes, List<int> enabledAlertTypes)
            {
                var similarTypeIds = new HashSet<int>();
                foreach (IAlertType alertType in alertTypes)
                {
                    similarTypeIdMap_[alertType.typeId] = alertType.similarTypes;
                    foreach (var typeId in alertType.similarTypes)
                    {
                        similarTypeIds.Add(typeId);
                    }
                }

                var enabledAlertTypeIds = new HashSet<int>(enabledAlertTypes);
                foreach (IAlertType alertType in alertTypes)
                {
                    if (!similarTypeIds.Contains(alertType.typeId))
                    {
                        // With an empty enabled list each type keeps the active flag it was
                        // fetched with, so an empty list means no saved choice rather than
                        // everything off.
                        if (enabledAlertTypeIds.Count > 0)
                        {
                            alertType.active = enabledAlertTypeIds.Contains(alertType.typeId);
                        }
                        alertTypes_.Add(alertType);
                    }
                }
            }

            public ObservableCollection<IAlertType> AlertTypes
            {
                get
                {
                    // A new collection is built on each read and advanced types are left out, but
                    // it holds the same objects as alertTypes_. A change to an item's active flag
                    // is therefore seen by GetEnabledAlertTypeIds, and advanced types still count
                    // there through their own active flag.
                    return new ObservableCollection<IAlertType>(alertTypes_.Where(x => !x.advanced));
                }
            }

            /// <summary>
            /// Returns each active listed type plus all of its similar ids. Example: type 1 active
            /// with similarTypes [2,3] and type 4 inactive gives {1,2,3}. The set drops repeats
            /// when two parents share a child, and the list order follows set enumeration.
            /// </summary>
            public List<int> GetEnabledAlertTypeIds()
            {
                var enabledTypeIds = new HashSet<int>();
                foreach (IAlertType alertType in alertTypes_)
                {
                    if (!alertType.active)
                    {
                        continue;
                    }

                    enabledTypeIds.Add(alertType.typeId);

                    if (similarTypeIdMap_.ContainsKey(alertType.typeId))
                    {
                        foreach (var childTypeId in similarTypeIdMap_[alertType.typeId])
                        {
                            enabledTypeIds.Add(childTypeId);
                        }
                    }
                }

                return new List<int>(enabledTypeIds);
            }
        }

        /// <summary>
        /// Groups carriers by country for the country and carrier combo boxes; setting
        /// SelectedCountryIndex raises a change for CarriersOfSelectedCountry so the carrier list
        /// is read again.
        /// </summary>
        private class CellPhoneDataSource : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public string PhoneNumber
            {
                get;
                set;
            }

            // Set of country supported by service
            public List<string> CarrierCountries
            {
                get;
            } = new List<string>();

            public List<ICarrier> CarriersOfSelectedCountry
            {
                get
                {
                    // Looks up the carrier list by the selected country's name, so
                    // SelectedCountryIndex must be a valid index into CarrierCountries when this
                    // is read.
                    return countryCarrierMap_[CarrierCountries[SelectedCountryIndex]];
                }
            }

            /// <summary>
            /// Stays -1 when no carrier matched the saved id; OnActivate only applies it to the
            /// combo box when it is 0 or more.
            /// </summary>
            public int SelectedCarrierIndex
            {
                get;
                private set;
            } = -1;

            public int SelectedCountryIndex
            {
                get
                {
                    return selectedCountryIndex_;
                }

                // Raises a change only for CarriersOfSelectedCountry, not for this property
                // itself.
                set
                {
                    selectedCountryIndex_ = value;
                    OnPropertyChanged("CarriersOfSelectedCountry");
                }
            }

            private int selectedCountryIndex_ = 0;

            private Dictionary<string, List<ICarrier>> countryCarrierMap_ = new Dictionary<string, List<ICarrier>>();

            private void OnPropertyChanged(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            /// <summary>
            /// Example: carriers A (USA), B (Canada) and C (USA) with carrierId equal to C's id
            /// give countries [Canada, USA], country index 1, carrier list [A, C] and carrier index
            /// 1. With no id match the country falls back to "USA" and the carrier index stays -1.
            /// </summary>
            public void Initialize(List<ICarrier> carriers, string carrierId, string phoneNumber)
            {
                PhoneNumber = phoneNumber;

                // Initialize Countries
                ICarrier selectedCarrier = null;
                foreach(var carrier in carriers)
                {
                    List<ICarrier> carrierList = null;
                    if (countryCarrierMap_.ContainsKey(carrier.country))
                    {
                        carrierList = countryCarrierMap_[carrier.country];
                    }
                    else
                    {
                        carrierList = new List<ICarrier>();
                        countryCarrierMap_[carrier.country] = carrierList;
                    }

                    carrierList.Add(carrier);

                    if (carrier.id.Equals(carrierId))
                    {
                        selectedCarrier = carrier;
                    }
                }

                CarrierCountries.AddRange(countryCarrierMap_.Keys);
                // Sorting fixes the order of the country combo box, so the country index has to be
                // computed after this step.
                CarrierCountries.Sort();
                var selectedCountry = "USA";
                if (selectedCarrier != null)
                {
                    selectedCountry = selectedCarrier.country;
                }
                // Sets the field rather than the property, so no change event is raised here;
                // OnActivate assigns the DataContext afterwards and the bindings read the values
                // then. Country keys are unique, so the last match is the only match, and -1 means
                // the country is absent.
                selectedCountryIndex_ = CarrierCountries.FindLastIndex(country =>
                {
                    return country.Equals(selectedCountry);
                });

                if (selectedCarrier != null)
                {
                    SelectedCarrierIndex = CarriersOfSelectedCountry.FindLastIndex(carrier =>
                    {
                        return carrier.id.Equals(selectedCarrier.id);
                    });
                }
            }
        }

        /// <summary>
        /// The bindings are set before any data arrives; OnActivate later sets monitor_.Data and
        /// calls NotifyAllPropertyChanges so they show the fetched values.
        /// </summary>
        public AlertControl()
        {
            InitializeComponent();
            IDC_TEXT_ALERT_EMAIL.DataContext = monitor_;
            IDC_CHECKBOX_UPLOAD_DATA.DataContext = monitor_;
        }

        /// <summary>
        /// Must run before OnActivate, which uses customerManager_ on its first line.
        /// </summary>
        public void Initialize(CustomerManager customerManager, ITabControlListener listener)
        {
            customerManager_ = customerManager;
            customerManager_.OnError += OnError;
            listener_ = listener;
        }

        public async Task<bool> OnActivate(TabState state)
        {
            var fetchedMonitor = await customerManager_.GetMonitor();
            var previousMonitor = customerManager_.Monitor;
            // Non-empty type lists found in customerManager_.Monitor after the fetch replace the
            // fetched ones, so selections already held there win over the fetched record.
            if (previousMonitor != null)
            {
                if (previousMonitor.enabledAlertTypes != null && previousMonitor.enabledAlertTypes.Count > 0)
                {
                    fetchedMonitor.enabledAlertTypes = previousMonitor.enabledAlertTypes;
                }

                if (previousMonitor.enabledObjectTypes != null && previousMonitor.enabledObjectTypes.Count > 0)
                {
                    fetchedMonitor.enabledObjectTypes = previousMonitor.enabledObjectTypes;
                }
            }
            // Must come before GetAlertTypes, which reads monitor_.enabledAlertTypes and
            // enabledObjectTypes from this data.
            monitor_.Data = fetchedMonitor;

            if (await GetAlertTypes(AudioTypeDataSource_, monitor_.enabledAlertTypes))
            {
                ID_AUDIO_ALERT_TYPES.DataContext = AudioTypeDataSource_;
            }

            if (await GetAlertTypes(ObjectTypeDataSource_, monitor_.enabledObjectTypes))
            {
                ID_OBJECT_ALERT_TYPES.DataContext = ObjectTypeDataSource_;
            }

            // Initialize cell phone data
            var carriers = await customerManager_.GetCarriers();
            cellPhoneDataSource_.Initialize(carriers, monitor_.carrierId, monitor_.phone);
            IDC_GRID_PHONE_INFO.DataContext = cellPhoneDataSource_;
            // The combo indexes are set after the DataContext so their items are already bound;
            // the carrier index is applied only when a saved carrier matched.
            IDC_COMBOBOX_COUNTRY.SelectedIndex = cellPhoneDataSource_.SelectedCountryIndex;
            if (cellPhoneDataSource_.SelectedCarrierIndex >= 0)
            {
                IDC_COMBOBOX_CARRIER.SelectedIndex = cellPhoneDataSource_.SelectedCarrierIndex;
            }
            // Attached after the initial selection is set, so that assignment does not go through
            // this handler; later picks update the data source, which rebinds the carrier list.
            IDC_COMBOBOX_COUNTRY.SelectionChanged += (sender, e) =>
            {
                cellPhoneDataSource_.SelectedCountryIndex = IDC_COMBOBOX_COUNTRY.SelectedIndex;
            };

            // Refreshes the email and upload bindings now that monitor_.Data holds the fetched
            // record.
            monitor_.NotifyAllPropertyChanges();
            return true;
        }

        private async Task<bool> GetAlertTypes(AlertTypeDataSource alertTypeDataSource, List<int> enabledAlertTypes)
        {
            // Category is passed as given, "alerttypes" or "objecttypes", to select the type list
            // fetched for this data source.
            var alertTypes = await customerManager_.GetAlertTypes(alertTypeDataSource.Category);
            alertTypeDataSource.Initialize(alertTypes, enabledAlertTypes);

            return true;
        }

        /// <summary>
        /// Checks carrier, then phone, then email, and stops at the first missing one with its
        /// message. The service is restarted only after the save succeeds, and the listener moves
        /// on only if the restart returns true.
        /// </summary>
        private async void OnOk(object sender, RoutedEventArgs e)
        {
            if (IDC_COMBOBOX_CARRIER.SelectedItem == null)
            {
                ShowError("Missing cell phone carrier");
                return;
            }

            if (string.IsNullOrEmpty(IDC_TEXT_ALERT_PHONE.Text))
            {
                ShowError("Missing cell phone number");
                return;
            }

            if (string.IsNullOrEmpty(IDC_TEXT_ALERT_EMAIL.Text))
            {
                ShowError("Missing email");
                return;
            }

            if (await SaveMonitor((ICarrier)IDC_COMBOBOX_CARRIER.SelectedItem))
            {
                ShowError("");
                if (await RestartService())
                {
                    listener_.OnOk(TabState.FINISH);
                }
            }
        }

        private async Task<bool> SaveMonitor(ICarrier carrier)
        {
            monitor_.carrierId = carrier.id;

            monitor_.phone = cellPhoneDataSource_.PhoneNumber;
            // Every "number" substring in the carrier's email template is replaced by the phone.
            // Example: template "number@gateway" and phone 5551234 give "5551234@gateway".
            monitor_.carrierEmail = carrier.email.Replace("number", monitor_.phone);

            // The lists are cleared and refilled in place rather than replaced, then rebuilt from
            // the current active flags of both data sources.
            monitor_.enabledAlertTypes.Clear();
            monitor_.enabledAlertTypes.AddRange(AudioTypeDataSource_.GetEnabledAlertTypeIds());

            monitor_.enabledObjectTypes.Clear();
            monitor_.enabledObjectTypes.AddRange(ObjectTypeDataSource_.GetEnabledAlertTypeIds());

            // A non-null result from CreateOrUpdateMonitor counts as success.
            return await customerManager_.CreateOrUpdateMonitor(monitor_.Data) != null;
        }

        /// <summary>
        /// An exception's message is shown in the tab and turned into false; a plain false from the
        /// controller is returned without a message.
        /// </summary>
        private async Task<bool> RestartService()
        {
            try
            {
                return await TORRETOServiceController.RestartService();
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
            return false;
        }

        private void OnError(string errorCode, string errorMessage)
        {
            // Errors raised while another tab is showing are not displayed here.
            if (listener_.IsActiveTab())
            {
                var uiErrorMessage = ConvertErrorMessage(errorCode, errorMessage);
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

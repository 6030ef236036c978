/*
 * Backs the About tab with product, version and licence details read live from the services. The
 * licence command opens a LicenseViewModel as a modal through the event aggregator. When a
 * ModalCloseEvent reports that this dialog succeeded, the licence properties are announced again
 * so the view re-reads them.
 */
using wellevia.Common;
using wellevia.Events;
using wellevia.Interfaces;

namespace wellevia.ViewModels
{
    /// <summary>
    /// The About tab: product, version and the licence, with the licence dialog.
    /// </summary>
    internal class AboutViewModel : ObservableObject, IViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDataService _dataService;
        private readonly IUtilsService _utilsService;
        private readonly IRsaService _rsaService;
        private readonly IUpdateService _updateService;

        internal AboutViewModel(IEventAggregator eventAggregator, IDataService dataService, IUtilsService utilsService, IRsaService rsaService, IUpdateService updateService)
        {
            _eventAggregator = eventAggregator;
            _dataService = dataService;
            _utilsService = utilsService;
            _rsaService = rsaService;
            _updateService = updateService;

            // Each click builds a fresh licence dialog that shares this view model's services; the
            // main window shows it when it receives the ModalOpenEvent.
            ApplyLicenseCommand = new RelayCommand(_ => _eventAggregator.Publish(new ModalOpenEvent(new LicenseViewModel(_eventAggregator, _dataService, _utilsService, _rsaService, _updateService))));
            MyAccountCommand = new RelayCommand(_ => _utilsService.Execute(LicenseViewModel.AccountUrl));
            _eventAggregator.Subscribe<ModalCloseEvent>(OnModalCloseEvent);
        }

        public string ProductName => _utilsService.CurrentProductName;
        public string Version => _utilsService.CurrentVersion;
        public string Publisher => "vendor.example";
        /// <summary>
        /// These read the RSA service on every get and raise no change themselves, so the view
        /// learns of a new licence only through OnModalCloseEvent.
        /// </summary>
        public bool IsLicensed => _rsaService.IsLicensed;
        public bool IsNotLicensed => !_rsaService.IsLicensed;
        public string UserName => _rsaService.LicenseData?.UserName ?? string.Empty;
        public string Email => _rsaService.LicenseData?.Email ?? string.Empty;
        /// <summary>
        /// With no licence data the null-conditional gives null, and the text falls back to empty.
        /// </summary>
        public string ExpiresOn => _rsaService.LicenseData?.EndDate.ToShortDateString() ?? string.Empty;

        public RelayCommand ApplyLicenseCommand { get; }

        /// <summary>
        /// Renewing and the account both open the account page of the vendor's website.
        /// </summary>
        public RelayCommand MyAccountCommand { get; }

        private void OnModalCloseEvent(ModalCloseEvent e)
        {
            // Every modal close arrives here, including the colour dialog and cancelled licence
            // dialogs; only a LicenseViewModel closing with a true Result refreshes the licence
            // properties.
            if (e.ViewModel is LicenseViewModel && e.Result)
            {
                OnPropertyChanged(nameof(IsLicensed));
                OnPropertyChanged(nameof(IsNotLicensed));
                OnPropertyChanged(nameof(UserName));
                OnPropertyChanged(nameof(Email));
                OnPropertyChanged(nameof(ExpiresOn));
            }
        }
    }
}

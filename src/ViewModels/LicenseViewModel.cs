/*
 * Checks a pasted licence text and, when it is accepted, stores it and publishes a save at once.
 * Apply runs the checks in order and then either closes the dialog with a true result, which the
 * About tab listens for, or sets HasError for the view.
 */
using wellevia.Common;
using wellevia.Events;
using wellevia.Interfaces;
using System.Threading.Tasks;

namespace wellevia.ViewModels
{
    /// <summary>
    /// The licence dialog. A licence is kept only when it parses, the server has a free seat for
    /// it and its signature holds.
    /// </summary>
    internal class LicenseViewModel : ObservableObject, IViewModel
    {
        /// <summary>
        /// Also used by the About tab for its account command.
        /// </summary>
        internal const string AccountUrl = "https://vendor.example/myaccount";
        private readonly IEventAggregator _eventAggregator;
        private readonly IDataService _dataService;
        private readonly IUtilsService _utilsService;
        private readonly IRsaService _rsaService;
        private readonly IUpdateService _updateService;
        private string _licenseText = string.Empty;
        private bool _hasError;

        internal LicenseViewModel(IEventAggregator eventAggregator, IDataService dataService, IUtilsService utilsService, IRsaService rsaService, IUpdateService updateService)
        {
            _eventAggregator = eventAggregator;
            _dataService = dataService;
            _utilsService = utilsService;
            _rsaService = rsaService;
            _updateService = updateService;

            ApplyCommand = new RelayCommand(async _ => await Apply());
            CancelCommand = new RelayCommand(_ => _eventAggregator.Publish(new ModalCloseEvent(this)));
            MyAccountCommand = new RelayCommand(_ => _utilsService.Execute(AccountUrl));
        }

        public string LicenseText
        {
            get => _licenseText;
            set
            {
                _licenseText = value;
                OnPropertyChanged(nameof(LicenseText));
            }
        }

        public bool HasError
        {
            get => _hasError;
            private set
            {
                _hasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }

        public RelayCommand ApplyCommand { get; }
        public RelayCommand CancelCommand { get; }
        public RelayCommand MyAccountCommand { get; }

        internal async Task Apply()
        {
            var licenseData = _rsaService.GetLicenseData(LicenseText);
            // The && chain stops at the first failure: text that does not parse never reaches the
            // server query, and the signature is checked only after the server allows
            // registration.
            if (licenseData != null && await _updateService.CanRegister(licenseData) && _rsaService.ValidateLicense(LicenseText))
            {
                // The licence is stored and a save is published before the dialog closes with a
                // true result.
                _dataService.Data.License = LicenseText;
                _eventAggregator.Publish(new SaveDataEvent());
                _eventAggregator.Publish(new ModalCloseEvent(this, true));
                return;
            }
            // Any failed check sets the same flag, so the view cannot tell which check failed.
            HasError = true;
        }
    }
}

/*
 * Backs the Updates tab: checking asks the update service for the available files, stores them as
 * Items and sets the service's NewVersionAvailable from the program file among them. Downloading
 * passes the selected items to the service and then checks again. Both runs show a busy state
 * through the event aggregator, and errors from the service are logged rather than thrown.
 */
using wellevia.Common;
using wellevia.Data;
using wellevia.Events;
using wellevia.Interfaces;
using wellevia.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace wellevia.ViewModels
{
    /// <summary>
    /// The Updates tab: the files the vendor's server offers, and the download of the selected
    /// ones.
    /// </summary>
    internal class UpdatesViewModel : ObservableObject, IViewModel
    {
        private readonly ILogger _log;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUtilsService _utilsService;
        private readonly IUpdateService _updateService;
        private List<Item> _items = [];

        internal UpdatesViewModel(ILogger log, IEventAggregator eventAggregator, IUtilsService utilsService, IUpdateService updateService)
        {
            _log = log;
            _eventAggregator = eventAggregator;
            _utilsService = utilsService;
            _updateService = updateService;

            CheckForUpdatesCommand = new RelayCommand(async _ => await CheckForUpdates());
            DownloadCommand = new RelayCommand(async _ => await Download());
            // Opens the help at its version history section.
            WhatIsNewCommand = new RelayCommand(_ => _eventAggregator.Publish(new OpenHelpEvent("#VersionHistory")));
        }

        public List<Item> Items
        {
            get => _items;
            private set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Read from the service, so CheckForUpdates announces it after setting the value there.
        /// </summary>
        public bool NewVersionAvailable => _updateService.NewVersionAvailable;

        public RelayCommand CheckForUpdatesCommand { get; }
        public RelayCommand DownloadCommand { get; }
        public RelayCommand WhatIsNewCommand { get; }

        internal async Task CheckForUpdates()
        {
            _eventAggregator.Publish(new SetBusyStateEvent(true));
            try
            {
                // The whole list is replaced; the setter raises the change for the view.
                Items = (await _updateService.CheckForUpdates()).ToList();
                // The program file is selected when the server has a newer version of it.
                _updateService.NewVersionAvailable = Items.Any(x => Path.GetExtension(x.Name) == ".exe" && x.IsSelected);
                OnPropertyChanged(nameof(NewVersionAvailable));
            }
            catch (Exception ex)
            {
                // On failure the previous Items and NewVersionAvailable stay as they were.
                _log.Error("Could not check for updates", ex);
            }
            // Reached after both success and a logged failure, so the busy state ends either way.
            _eventAggregator.Publish(new SetBusyStateEvent(false));
        }

        internal async Task Download()
        {
            _eventAggregator.Publish(new SetBusyStateEvent(true));
            // Stays false when the download throws, so a failed download does not restart.
            var restart = false;
            try
            {
                restart = await _updateService.DownloadUpdates(Items.Where(x => x.IsSelected).ToList());
            }
            catch (Exception ex)
            {
                _log.Error("Could not download updates", ex);
            }
            // Listing again ends the busy state.
            await CheckForUpdates();
            // Restart is requested only after the list has been fetched again and the service
            // reported true.
            if (restart)
            {
                _utilsService.Restart(2, "-updates");
            }
        }
    }
}

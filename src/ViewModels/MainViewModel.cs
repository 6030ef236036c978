/*
 * Builds the four tab pages once and switches among them, and keeps the title bar message and the
 * current modal dialog. Other view models drive it through the event aggregator: TabChangedEvent
 * selects a tab, TitlebarMessageEvent sets the message, ModalOpenEvent shows a dialog and
 * ModalCloseEvent removes it. The translation and settings pages are also kept in fields, for the
 * unsaved-changes check and for re-reading languages when the Settings tab is shown.
 */
using wellevia.Common;
using wellevia.Data;
using wellevia.Enums;
using wellevia.Events;
using wellevia.Interfaces;
using wellevia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace wellevia.ViewModels
{
    /// <summary>
    /// The main window: the tab list, the page of the selected tab, the title bar message and the
    /// modal dialog over the page.
    /// </summary>
    internal class MainViewModel : ObservableObject, IViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDataService _dataService;
        private readonly TranslationViewModel _translationViewModel;
        private readonly SettingsViewModel _settingsViewModel;
        /// <summary>
        /// One page per TabType, created once and kept, so a page keeps its state while the user
        /// moves between tabs; CurrentPage looks up the selected type here.
        /// </summary>
        private readonly Dictionary<TabType, IViewModel> _pages;
        private TabData? _selectedTab;
        private string _titlebarMessage = string.Empty;
        private object? _modalViewModel;

        internal MainViewModel(ILogger log, IEventAggregator eventAggregator, IDataService dataService, IDialogService dialogService, IUtilsService utilsService, IRsaService rsaService, IUpdateService updateService, ITranslateService translateService)
        {
            _eventAggregator = eventAggregator;
            _dataService = dataService;
            _translationViewModel = new TranslationViewModel(eventAggregator, dataService, dialogService, translateService);
            _settingsViewModel = new SettingsViewModel(log, eventAggregator, dataService);
            _pages = new Dictionary<TabType, IViewModel>
            {
                { TabType.Translation, _translationViewModel },
                { TabType.Settings, _settingsViewModel },
                { TabType.Updates, new UpdatesViewModel(log, eventAggregator, utilsService, updateService) },
                { TabType.About, new AboutViewModel(eventAggregator, dataService, utilsService, rsaService, updateService) }
            };
            // The help section is a named place in the user manual, one for each tab.
            Tabs = Enum.GetValues<TabType>().Select(x => new TabData(x, "#" + x)).ToList();
            // Going through the setter marks the first tab as selected and raises the change;
            // Enum.GetValues lists the values in order of their numbers.
            SelectedTab = Tabs[0];

            SwitchThemeCommand = new RelayCommand(_ => SwitchTheme());
            HelpCommand = new RelayCommand(_ => _eventAggregator.Publish(new OpenHelpEvent(SelectedTab.HelpSection)));

            // First finds a tab for every TabType, since the tab list was built from all the enum
            // values.
            _eventAggregator.Subscribe<TabChangedEvent>(e => SelectedTab = Tabs.First(x => x.Type == e.TabType));
            _eventAggregator.Subscribe<TitlebarMessageEvent>(e => TitlebarMessage = e.Message);
            // A new modal replaces whatever dialog was shown before.
            _eventAggregator.Subscribe<ModalOpenEvent>(e => ModalViewModel = e.ViewModel);
            _eventAggregator.Subscribe<ModalCloseEvent>(OnModalCloseEvent);
        }

        public List<TabData> Tabs { get; }

        public TabData SelectedTab
        {
            get => _selectedTab!;
            set
            {
                // A null from the view, such as a cleared list selection, keeps the current tab.
                if (value == null)
                {
                    return;
                }
                if (_selectedTab != null)
                {
                    _selectedTab.IsSelected = false;
                }
                _selectedTab = value;
                _selectedTab.IsSelected = true;
                // The Settings tab re-reads its language files every time it is shown.
                if (value.Type == TabType.Settings)
                {
                    _settingsViewModel.ReadLanguages();
                }
                OnPropertyChanged(nameof(SelectedTab));
                // CurrentPage is computed from the selected tab, so it must be announced as well.
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        public IViewModel CurrentPage => _pages[SelectedTab.Type];

        public string TitlebarMessage
        {
            get => _titlebarMessage;
            set
            {
                _titlebarMessage = value;
                OnPropertyChanged(nameof(TitlebarMessage));
            }
        }

        public object? ModalViewModel
        {
            get => _modalViewModel;
            set
            {
                _modalViewModel = value;
                OnPropertyChanged(nameof(ModalViewModel));
                // IsModalOpen is derived from this property and changes with it.
                OnPropertyChanged(nameof(IsModalOpen));
            }
        }

        public bool IsModalOpen => ModalViewModel != null;

        public Settings Settings => _dataService.Data.Settings;

        /// <summary>
        /// True while the translation has changes that are not saved.
        /// </summary>
        internal bool HasUnsavedChanges => _translationViewModel.HasChanges;

        public RelayCommand SwitchThemeCommand { get; }
        public RelayCommand HelpCommand { get; }

        private void SwitchTheme()
        {
            // Flipped in the settings first, so the published event carries the new value.
            Settings.DarkMode = !Settings.DarkMode;
            _eventAggregator.Publish(new ThemeChanged(Settings.DarkMode));
        }

        private void OnModalCloseEvent(ModalCloseEvent e)
        {
            // Reference comparison: a close from a dialog that is no longer the one shown, such as
            // one replaced by a newer ModalOpenEvent, leaves the current modal in place.
            if (e.ViewModel == ModalViewModel)
            {
                ModalViewModel = null;
            }
        }
    }
}

/*
 * Backs the Settings tab by binding straight to the shared Settings object, with extra work for a
 * few values: the language also switches the static TranslationService, the log level also goes to
 * the logger, and a UseGpu change is published as a rendering-mode event. The language list is
 * rebuilt from English plus the lang folder each time MainViewModel selects this tab.
 */
using wellevia.Common;
using wellevia.Data;
using wellevia.Events;
using wellevia.Interfaces;
using wellevia.Logging;
using wellevia.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace wellevia.ViewModels
{
    /// <summary>
    /// The Settings tab. Each change goes straight into the settings, which are saved when the
    /// main window closes.
    /// </summary>
    internal class SettingsViewModel : ObservableObject, IViewModel
    {
        private readonly ILogger _log;
        private readonly IEventAggregator _eventAggregator;

        internal SettingsViewModel(ILogger log, IEventAggregator eventAggregator, IDataService dataService)
        {
            _log = log;
            _eventAggregator = eventAggregator;
            DataService = dataService;

            // The languages are read when the tab is shown, by ReadLanguages.
            ChangeColorCommand = new RelayCommand(_ => _eventAggregator.Publish(new ModalOpenEvent(new ColorSelectorViewModel(_eventAggregator, DataService))));
            Settings.PropertyChanged += OnSettingsChanged;
        }

        internal IDataService DataService { get; }

        public Settings Settings => DataService.Data.Settings;

        public List<Language> Languages { get; private set; } = [];

        public Language? SelectedLanguage
        {
            // Matched by code; null when no listed language has that code, which is the case
            // before ReadLanguages first fills the list.
            get => Languages.FirstOrDefault(x => x.Code == Settings.Language);
            set
            {
                if (value != null)
                {
                    Settings.Language = value.Code;
                    // The static TranslationService also gets the code, so text looked up through
                    // it afterwards uses the new language.
                    TranslationService.LanguageCode = value.Code;
                    OnPropertyChanged(nameof(SelectedLanguage));
                }
            }
        }

        /// <summary>
        /// The position in the list None, Errors, All.
        /// </summary>
        public int LogLevel
        {
            get => Settings.LogLevel;
            set
            {
                Settings.LogLevel = value;
                // The list position is cast straight to the enum, so position 2 becomes the
                // LogLevel value 2; the enum order must follow the list.
                _log.LogLevel = (LogLevel)value;
                OnPropertyChanged(nameof(LogLevel));
            }
        }

        public RelayCommand ChangeColorCommand { get; }

        /// <summary>
        /// Lists English and each lang/*.ini again, so a language file downloaded since shows up.
        /// </summary>
        internal void ReadLanguages()
        {
            var languages = new List<Language> { new() { Name = "English", Code = "en-US" } };
            var langFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang");
            if (Directory.Exists(langFolder))
            {
                foreach (var file in Directory.GetFiles(langFolder, "*.ini"))
                {
                    // Each line is split at '=' into a trimmed key and value: "LanguageName =
                    // Deutsch" gives key LanguageName and value Deutsch, while a line with no '='
                    // or with two of them is dropped. The lookup allows repeated keys, and
                    // FirstOrDefault takes the first.
                    var values = File.ReadLines(file).Select(x => x.Split('=')).Where(x => x.Length == 2).ToLookup(x => x[0].Trim(), x => x[1].Trim());
                    // A missing key gives an empty sequence, so a lang/de-DE.ini without these
                    // keys appears with name and code "de-DE".
                    languages.Add(new Language { Name = values["LanguageName"].FirstOrDefault() ?? Path.GetFileNameWithoutExtension(file), Code = values["LanguageCode"].FirstOrDefault() ?? Path.GetFileNameWithoutExtension(file) });
                }
            }
            Languages = languages;
            OnPropertyChanged(nameof(Languages));
            // The list holds new objects, so SelectedLanguage is announced again for the view to
            // match the selection to them.
            OnPropertyChanged(nameof(SelectedLanguage));
        }

        private void OnSettingsChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Settings.UseGpu))
            {
                _eventAggregator.Publish(new SetRenderingModeEvent(Settings.UseGpu));
            }
        }
    }
}

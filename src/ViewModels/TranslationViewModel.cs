/*
 * Connects the Translation tab to the translate service, which owns the file paths, the language
 * codes and the collection of rows; this class mostly passes values through and raises change
 * notifications. Open, Save and Save As go through the dialog service, and Save falls back to Save
 * As when a file has no path yet. HasChanges is set by any change to the collection or to a row,
 * and cleared after a successful open, a save or an options-driven translation. Translation runs
 * show a busy state through the event aggregator.
 */
using wellevia.Common;
using wellevia.Data;
using wellevia.Events;
using wellevia.Interfaces;
using wellevia.Services;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace wellevia.ViewModels
{
    /// <summary>
    /// The Translation tab: the source and target files, their rows and the online translation.
    /// A command parameter of "Source" means the source file, anything else the target file.
    /// </summary>
    internal class TranslationViewModel : ObservableObject, IViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDataService _dataService;
        private readonly IDialogService _dialogService;
        private readonly ITranslateService _translateService;
        private TranslationItem? _selectedItem;
        private bool _hasChanges;

        internal TranslationViewModel(IEventAggregator eventAggregator, IDataService dataService, IDialogService dialogService, ITranslateService translateService)
        {
            _eventAggregator = eventAggregator;
            _dataService = dataService;
            _dialogService = dialogService;
            _translateService = translateService;

            // The view passes "Source" or another value as the command parameter, and IsSource
            // turns it into the flag that every file method takes.
            OpenCommand = new RelayCommand(p => Open(IsSource(p)));
            SaveCommand = new RelayCommand(p => Save(IsSource(p)));
            SaveAsCommand = new RelayCommand(p => SaveAs(IsSource(p)));
            TranslateCommand = new RelayCommand(async _ => await Translate());
            // Cancel only sets the service's IsCanceled flag; stopping the running translation is
            // left to the service.
            CancelCommand = new RelayCommand(_ => _translateService.IsCanceled = true);
            AddCommand = new RelayCommand(_ => Add());
            RemoveCommand = new RelayCommand(_ => Remove());

            // Row-level handlers are attached in OnTranslationItemsChanged as rows enter the
            // collection.
            _translateService.TranslationItems.CollectionChanged += OnTranslationItemsChanged;
            // A TranslateOptions event runs the service's TranslateCmd with those options, apart
            // from the Translate button.
            _eventAggregator.Subscribe<TranslateOptions>(OnTranslateOptions);
        }

        /// <summary>
        /// The rows shown: all of them, or only the untranslated ones.
        /// </summary>
        public IEnumerable<TranslationItem> Items => ShowUntranslatedOnly ? _translateService.TranslationItems.Where(x => x.TargetRequired).ToList() : _translateService.TranslationItems;

        public TranslationItem? SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public bool ShowUntranslatedOnly
        {
            // Stored in the settings, so the filter is saved with the rest of the data.
            get => _dataService.Data.Settings.ShowUntranslatedOnly;
            set
            {
                _dataService.Data.Settings.ShowUntranslatedOnly = value;
                OnPropertyChanged(nameof(ShowUntranslatedOnly));
                // Items is computed from this flag, so it is announced again.
                OnPropertyChanged(nameof(Items));
            }
        }

        public string SourceFile => _translateService.SourceTranslationFile;
        public string TargetFile => _translateService.TargetTranslationFile;

        public List<string> LanguageCodes => _translateService.SupportedLanguageCodes;

        public string SourceLanguageCode
        {
            get => _translateService.SourceLanguageCode;
            set
            {
                _translateService.SourceLanguageCode = value;
                OnPropertyChanged(nameof(SourceLanguageCode));
            }
        }

        public string TargetLanguageCode
        {
            get => _translateService.TargetLanguageCode;
            set
            {
                _translateService.TargetLanguageCode = value;
                OnPropertyChanged(nameof(TargetLanguageCode));
            }
        }

        public bool HasChanges
        {
            get => _hasChanges;
            private set
            {
                _hasChanges = value;
                OnPropertyChanged(nameof(HasChanges));
            }
        }

        public RelayCommand OpenCommand { get; }
        public RelayCommand SaveCommand { get; }
        public RelayCommand SaveAsCommand { get; }
        public RelayCommand TranslateCommand { get; }
        public RelayCommand CancelCommand { get; }
        public RelayCommand AddCommand { get; }
        public RelayCommand RemoveCommand { get; }

        private static bool IsSource(object? parameter)
        {
            // A non-string parameter gives null from 'as', so it counts as the target.
            return parameter as string == "Source";
        }

        private string FilePath(bool isSource)
        {
            return isSource ? _translateService.SourceTranslationFile : _translateService.TargetTranslationFile;
        }

        private static string? Folder(string file)
        {
            // An empty path gives no initial folder; C:\work\de.ini gives C:\work.
            return string.IsNullOrEmpty(file) ? null : Path.GetDirectoryName(file);
        }

        private void Open(bool isSource)
        {
            var file = _dialogService.BrowseForFile(TranslationService.GetValue("AllFiles") + "|*.*", TranslationService.GetValue("BrowseFileTitle"), Folder(FilePath(isSource)));
            if (file != null)
            {
                // HasChanges is cleared after the file is loaded and shown, so collection events
                // raised while loading do not leave it set.
                _translateService.OpenFile(file, isSource);
                Refresh();
                HasChanges = false;
            }
        }

        private void Save(bool isSource)
        {
            var file = FilePath(isSource);
            if (string.IsNullOrEmpty(file))
            {
                // A file without a path goes to Save As; if that dialog is cancelled, nothing is
                // saved.
                SaveAs(isSource);
                return;
            }
            // The flag is cleared only when the service reports a successful write.
            if (_translateService.SaveToFile(file, isSource))
            {
                HasChanges = false;
            }
        }

        private void SaveAs(bool isSource)
        {
            var current = FilePath(isSource) ?? string.Empty;
            // The current file name and folder seed the dialog; an empty path gives an empty name
            // and no folder.
            var file = _dialogService.SaveFileLocation(TranslationService.GetValue("AllFiles") + "|*.*", TranslationService.GetValue("BrowseFileTitle"), Folder(current), Path.GetFileName(current));
            if (file != null)
            {
                if (isSource)
                {
                    _translateService.SourceTranslationFile = file;
                }
                else
                {
                    _translateService.TargetTranslationFile = file;
                }
                // The path is set now, so this Save writes directly instead of returning to Save
                // As.
                Save(isSource);
                // Refresh shows the new file name.
                Refresh();
            }
        }

        private async Task Translate()
        {
            _eventAggregator.Publish(new SetBusyStateEvent(true));
            await _translateService.Translate();
            // Items is announced again so the view shows the rows as the translation left them.
            _eventAggregator.Publish(new SetBusyStateEvent(false));
            OnPropertyChanged(nameof(Items));
        }

        /// <summary>
        /// Adds an empty row below the selected one, or at the end when none is selected.
        /// </summary>
        private void Add()
        {
            var items = _translateService.TranslationItems;
            var item = new TranslationItem();
            // With five rows and the third one selected, IndexOf gives 2 and the new row goes in
            // at 3; with none selected it goes in at 5, the end.
            items.Insert(SelectedItem == null ? items.Count : items.IndexOf(SelectedItem) + 1, item);
            // Renumber keeps each row's Index equal to its position after the insert moved the
            // later rows.
            Renumber();
            SelectedItem = item;
        }

        private void Remove()
        {
            if (SelectedItem != null)
            {
                _translateService.TranslationItems.Remove(SelectedItem);
                Renumber();
                SelectedItem = null;
            }
        }

        private void Renumber()
        {
            var items = _translateService.TranslationItems;
            // After the row at 2 is removed from rows 0 to 4, the old rows 3 and 4 become 2 and 3.
            for (var i = 0; i < items.Count; i++)
            {
                items[i].Index = i;
            }
            // The view re-reads the rows, which also rebuilds the filtered list when only
            // untranslated rows are shown.
            OnPropertyChanged(nameof(Items));
        }

        private async void OnTranslateOptions(TranslateOptions options)
        {
            _eventAggregator.Publish(new SetBusyStateEvent(true));
            await _translateService.TranslateCmd(options);
            _eventAggregator.Publish(new SetBusyStateEvent(false));
            Refresh();
            // Cleared last, after the refresh, as in Open.
            HasChanges = false;
        }

        /// <summary>
        /// Tells the view that the files, languages and rows may all have changed.
        /// </summary>
        private void Refresh()
        {
            OnPropertyChanged(nameof(SourceFile));
            OnPropertyChanged(nameof(TargetFile));
            OnPropertyChanged(nameof(SourceLanguageCode));
            OnPropertyChanged(nameof(TargetLanguageCode));
            OnPropertyChanged(nameof(Items));
        }

        private void OnTranslationItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems and OldItems are null for actions that carry no items, and the empty list
            // then makes the loop do nothing.
            foreach (TranslationItem item in e.NewItems ?? new List<TranslationItem>())
            {
                item.PropertyChanged += OnTranslationItemChanged;
            }
            foreach (TranslationItem item in e.OldItems ?? new List<TranslationItem>())
            {
                item.PropertyChanged -= OnTranslationItemChanged;
            }
            // Any change to the collection counts as unsaved.
            HasChanges = true;
        }

        private void OnTranslationItemChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Edits to any row's properties also count as unsaved changes.
            HasChanges = true;
        }
    }
}

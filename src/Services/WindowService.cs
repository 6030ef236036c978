/*
 * Manages the single main window. The first show request creates it, restores and clamps its saved
 * bounds, and hooks closing, which saves the bounds. After the window closes both references are
 * dropped, so the next request builds a new window. A close with unsaved changes is cancelled and
 * becomes a confirmation modal; a positive answer arrives as ModalCloseEvent, which sets
 * _exitConfirmed and closes the window again. Theme, accent colour and rendering events change
 * application-wide resources or settings.
 */
using System.Windows;
using wellevia.Enums;
using System.Windows.Media;
using wellevia.Data;
using wellevia.Events;
using wellevia.Interfaces;
using wellevia.Logging;
using wellevia.ViewModels;
using wellevia.Views;
using System.Windows.Interop;

namespace wellevia.Services;

internal class WindowService
{
    private readonly ILogger _log;
    private readonly IEventAggregator _eventAggregator;
    private readonly IDataService _dataService;
    private readonly IDialogService _dialogService;
    private readonly IUtilsService _utilsService;
    private readonly IRsaService _rsaService;
    private readonly IUpdateService _updateService;
    private readonly ITranslateService _translateService;
    /// <summary>
    /// Null whenever no main window exists; the Closed handler resets it.
    /// </summary>
    private Window _mainView = null;
    private IViewModel _mainViewModel;
    /// <summary>
    /// Lets the second Close after a confirmed exit skip the unsaved-changes check.
    /// </summary>
    private bool _exitConfirmed;

    internal WindowService(ILogger log, IEventAggregator eventAggregator, IDataService dataService, IDialogService dialogService, IUtilsService utilsService, IRsaService rsaService, IUpdateService updateService, ITranslateService translateService)
    {
        _log = log;
        _eventAggregator = eventAggregator;
        _dataService = dataService;
        _dialogService = dialogService;
        _utilsService = utilsService;
        _rsaService = rsaService;
        _updateService = updateService;
        _translateService = translateService;

        _eventAggregator.Subscribe<ShowMainViewEvent>(OnShowMainViewEvent);
        _eventAggregator.Subscribe<AccentColorChanged>(OnAccentColorChanged);
        _eventAggregator.Subscribe<ThemeChanged>(OnThemeChanged);
        _eventAggregator.Subscribe<SetRenderingModeEvent>(OnSetRenderingModeEvent);
        _eventAggregator.Subscribe<ModalCloseEvent>(OnModalCloseEvent);
    }

    private void OnShowMainViewEvent(object e)
    {
        if (_mainView == null)
        {
            _mainViewModel = new MainViewModel(_log, _eventAggregator, _dataService, _dialogService, _utilsService, _rsaService, _updateService, _translateService);
            _mainView = new MainView(_eventAggregator) { DataContext = _mainViewModel };

            // SourceInitialized is raised before the window is first rendered, so the saved bounds
            // apply before it appears.
            _mainView.SourceInitialized += (s, a) =>
            {
                try
                {
                    var windowPosition = _dataService.Data.Settings.Position;

                    if (windowPosition != null)
                    {
                        _mainView.Left = windowPosition.Left;
                        _mainView.Top = windowPosition.Top;
                        _mainView.Width = windowPosition.Width;
                        _mainView.Height = windowPosition.Height;
                        // Stored as the integer form of WindowState, as written in Closing.
                        _mainView.WindowState = (WindowState)windowPosition.WindowState;
                        // Pulls the restored bounds back onto the current desktop, e.g. when a
                        // monitor the window used is gone.
                        RepositionWindow(_mainView);
                    }
                }
                catch (Exception exception)
                {
                    _log.Error(exception);
                }
            };

            _mainView.Closing += (s, a) =>
            {
                // Unsaved changes are confirmed first; a yes closes the window again.
                if (!_exitConfirmed && ((MainViewModel)_mainViewModel).HasUnsavedChanges)
                {
                    // Cancelling stops this close; the window closes again only after
                    // ModalCloseEvent confirms.
                    a.Cancel = true;
                    _eventAggregator.Publish(new ModalOpenEvent(new MessageViewModel(_eventAggregator, ConfirmationType.ExitWithoutSave)));
                    return;
                }

                if (_dataService.Data.Settings.Position == null)
                    _dataService.Data.Settings.Position = new Position();

                // RestoreBounds keep the normal-state bounds even while the window is maximized or
                // minimized; they are rounded to whole units.
                _dataService.Data.Settings.Position.Left = Math.Round(_mainView.RestoreBounds.Left);
                _dataService.Data.Settings.Position.Top = Math.Round(_mainView.RestoreBounds.Top);
                _dataService.Data.Settings.Position.Width = Math.Round(_mainView.RestoreBounds.Width);
                _dataService.Data.Settings.Position.Height = Math.Round(_mainView.RestoreBounds.Height);
                _dataService.Data.Settings.Position.WindowState = (int)_mainView.WindowState;
                _eventAggregator.Publish(new SaveDataEvent());
            };

            _mainView.Closed += (s, a) =>
            {
                // The next ShowMainViewEvent then creates a new view model and window.
                _mainView = null;
                _mainViewModel = null;
            };
        }

        // An existing window is shown if hidden, activated, restored from minimized and focused.
        if (!_mainView.IsVisible)
            _mainView.Show();
        _mainView.Activate();
        if (_mainView.WindowState == WindowState.Minimized)
            _mainView.WindowState = WindowState.Normal;
        _mainView.Focus();
    }

    private void OnModalCloseEvent(ModalCloseEvent e)
    {
        // Only a positive answer to the exit confirmation closes the window; other modals and
        // negative answers are ignored.
        if (e.ViewModel is MessageViewModel { ConfirmationType: ConfirmationType.ExitWithoutSave } && e.Result)
        {
            _exitConfirmed = true;
            _mainView?.Close();
        }
    }

    private void OnAccentColorChanged(AccentColorChanged accentColorChanged)
    {
        SetAccentColor(accentColorChanged.HexColor);
    }

    private void SetAccentColor(string hexColor)
    {
        try
        {
            // Both a brush and a colour resource are replaced, so resources that use either type
            // get the accent. An unparseable hex string is logged.
            Application.Current.Resources["FocusBrush"] = (SolidColorBrush)new BrushConverter().ConvertFromInvariantString(hexColor);
            Application.Current.Resources["FocusColor"] = (Color)ColorConverter.ConvertFromString(hexColor);
        }
        catch (Exception ex)
        {
            _log.Error("Could not set accent color: " + hexColor, ex);
        }
    }

    private void OnThemeChanged(ThemeChanged themeChanged)
    {
        try
        {
            var theme = themeChanged.IsDarkMode ? "DarkTheme" : "LightTheme";
            // Relies on the theme dictionary being the first merged dictionary; setting its Source
            // reloads it from the chosen theme file.
            Application.Current.Resources.MergedDictionaries[0].Source = new Uri("Themes/" + theme + ".xaml", UriKind.RelativeOrAbsolute);
        }
        catch (Exception ex)
        {
            _log.Error("Could not set theme.", ex);
        }
    }

    private void OnSetRenderingModeEvent(SetRenderingModeEvent e)
    {
        // Applies to the whole process: SoftwareOnly turns off hardware rendering for every
        // window.
        RenderOptions.ProcessRenderMode = e.UseGpu ? RenderMode.Default : RenderMode.SoftwareOnly;
    }

    /// <summary>
    /// Clamps the window into the virtual screen that spans all monitors, top and left first.
    /// Example: virtual screen left 0 and width 1920, window left 1800 and width 400; 2200 exceeds
    /// 1920, so left becomes 1920 + 0 - 400 = 1520.
    /// </summary>
    private static void RepositionWindow(Window window)
    {
        if (window == null)
            return;

        if (window.Top < SystemParameters.VirtualScreenTop)
            window.Top = SystemParameters.VirtualScreenTop;

        if (window.Left < SystemParameters.VirtualScreenLeft)
            window.Left = SystemParameters.VirtualScreenLeft;

        if (window.Left + window.Width > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth)
            window.Left = SystemParameters.VirtualScreenWidth + SystemParameters.VirtualScreenLeft - window.Width;

        if (window.Top + window.Height > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
            window.Top = SystemParameters.VirtualScreenHeight + SystemParameters.VirtualScreenTop - window.Height;
    }
}

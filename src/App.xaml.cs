/*
 * Starts the application: it hooks three global exception handlers, builds the logger, argument,
 * event and data services, applies the stored log level and checks the license, then lets only the
 * first running instance go on. That instance wires the remaining services in dependency order and
 * pushes stored settings out as events. Later launches hand their arguments to it, and they become
 * the same ProcessArgsEvent used at startup. Exceptions reaching any of the three global handlers
 * are logged and end the process, as does any failure inside OnStartup.
 */
using wellevia.Common;
using wellevia.Events;
using wellevia.Interfaces;
using wellevia.Logging;
using wellevia.Services;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace wellevia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// In a second instance, which exits early, only _log, _argsService, _eventAggregator,
        /// _dataService and _rsaService are ever assigned; the rest stay null.
        /// </summary>
        private ILogger _log;
        private IEventAggregator _eventAggregator;
        private IArgsService _argsService;
        private IDataService _dataService;
        private IUtilsService _utilsService;
        private IDialogService _dialogService;
        private IRsaService _rsaService;
        private IUpdateService _updateService;
        private ITranslateService _translateService;
        private WindowService _windowService;

        /// <summary>
        /// Timeout on app startup for API requests (default is 100s!)
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // Handlers are attached before anything else, so exceptions on the dispatcher, on
                // other threads or in unobserved tasks during the rest of startup are caught too;
                // all three write through _log.
                Application.Current.DispatcherUnhandledException += CurrentDispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
                TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;

                var processPath = string.Empty;
                var version = string.Empty;
                var rootPath = string.Empty;
                var pid = 0;
                using (var currentProcess = System.Diagnostics.Process.GetCurrentProcess())
                {
                    processPath = currentProcess.MainModule.FileName;
                    rootPath = AppDomain.CurrentDomain.BaseDirectory;
                    pid = currentProcess.Id;
                    version = FileVersionInfo.GetVersionInfo(processPath).ProductVersion;
                }

                // The logger is built first because every later service takes it; the log file
                // goes in the application base directory.
                _log = new Logger(Path.Combine(rootPath, "bttool.log"), pid);
                _log.LogFailure += OnLogFailure;
                _argsService = new ArgsService(e.Args);
                _eventAggregator = new EventAggregator();
                _dataService = new DataService(_log, _eventAggregator);
                // Every read of _dataService.Data below comes after this publish.
                _eventAggregator.Publish(new LoadDataEvent());

                // A stored level that is not a defined LogLevel value is skipped without a cast,
                // so the logger keeps the level it was created with.
                if (Enum.IsDefined(typeof(LogLevel), _dataService.Data.Settings.LogLevel))
                {
                    _log.LogLevel = (LogLevel)_dataService.Data.Settings.LogLevel;
                }

                _rsaService = new RsaService(_log);
                _rsaService.ValidateLicense(_dataService.Data.License);

                _log.Info($"Process start. Version: {version} Command: {Path.GetFileName(processPath)} {string.Join(" ", e.Args)}");

                var instanceService = new SingleInstanceService(_log, _argsService);

                // A second launch exits at once with code 0 and never reaches base.OnStartup.
                if (instanceService.IsFirstInstance())
                {
                    // Only the first instance subscribes, so arguments from later launches reach
                    // it through OnArgumentsReceived.
                    instanceService.OnArgumentsReceived += OnArgumentsReceived;
                    RemovePreviousVersionFiles();
                    // Services are built in dependency order: TranslateService before
                    // UtilsService, UtilsService and RsaService before UpdateService, and
                    // WindowService last because it takes all of them. TranslateService and
                    // UtilsService share the 10-second HttpClient.
                    _translateService = new TranslateService(_log, _dataService, _httpClient);
                    _utilsService = new UtilsService(_log, _eventAggregator, _translateService, _rsaService, _httpClient, processPath, rootPath, pid, version);
                    _dialogService = new DialogService();
                    _updateService = new UpdateService(_log, _eventAggregator, _dataService, _utilsService, _rsaService);
                    _windowService = new WindowService(_log, _eventAggregator, _dataService, _dialogService, _utilsService, _rsaService, _updateService, _translateService);

                    TranslationService.LanguageCode = _dataService.Data.Settings.Language;

                    // Stored appearance settings and the command-line arguments are published only
                    // after every service is constructed, so handlers those services subscribed
                    // receive them.
                    _eventAggregator.Publish(new AccentColorChanged(_dataService.Data.Settings.AccentColor));
                    _eventAggregator.Publish(new ThemeChanged(_dataService.Data.Settings.DarkMode));
                    _eventAggregator.Publish(new ProcessArgsEvent(e.Args));

                    if (_dataService.Data.Settings.CheckUpdates)
                    {
                        _updateService.CheckNewVersion(5000);
                    }

                    _eventAggregator.Publish(new SetRenderingModeEvent(_dataService.Data.Settings.UseGpu));
                }
                else
                {
                    // Not the first instance — exit
                    Environment.Exit(0);
                }
                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                // A startup failure is logged and ends the process, which would otherwise go on
                // with no window and keep later launches from starting.
                _log.Error("Unexpected error during startup", ex);
                Environment.Exit(1);
            }
        }

        private void OnLogFailure(object sender, LogFailureEventArgs e)
        {
            // Null-conditional because the logger exists before the event aggregator, and a
            // logging failure raised in between publishes nothing.
            _eventAggregator?.Publish(new TitlebarMessageEvent(TranslationService.GetValue("ReadOnlyMode")));
        }

        private void TaskSchedulerUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Message --- {e.Exception.Message}");
            sb.AppendLine($"Source --- {e.Exception.Source}");
            sb.AppendLine($"StackTrace --- {e.Exception.StackTrace}");
            sb.AppendLine($"TargetSite --- {e.Exception.TargetSite}");
            _log.Error(sb.ToString());
            Environment.Exit(0);
        }

        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _log.Error(e.ExceptionObject.ToString());
            Environment.Exit(0);
        }

        private void CurrentDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Message --- {e.Exception.Message}");
            sb.AppendLine($"Source --- {e.Exception.Source}");
            sb.AppendLine($"StackTrace --- {e.Exception.StackTrace}");
            sb.AppendLine($"TargetSite --- {e.Exception.TargetSite}");
            _log.Error(sb.ToString());
            // Marking the exception handled stops WPF's own crash handling, so the process ends
            // here with code 0 after the log line is written.
            e.Handled = true;
            Environment.Exit(0);
        }

        private void RemovePreviousVersionFiles()
        {
            // Only *.bak files directly in the base directory are deleted. A file that cannot be
            // deleted is logged and the loop goes on to the next.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.bak", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    _log.Error("Could not remove file: " + file, e);
                }
            }
        }

        private void OnArgumentsReceived(string args)
        {
            // The publish is queued on the UI dispatcher, so subscribers run on the UI thread
            // whatever thread raised the event.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The received string is split on single spaces: "-a -b" gives ["-a", "-b"]. An
                // argument that contains a space becomes two entries, and two spaces in a row give
                // an empty entry.
                _eventAggregator.Publish(new ProcessArgsEvent(args.Split(' ')));
            }));
        }
    }
}

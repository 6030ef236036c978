/*
 * Holds the running process's file, folder, pid and version, the product code and name, and the
 * shared HttpClient. It also turns startup arguments and help requests into events and process
 * launches. The constructor stores the caller's values and subscribes both handlers through the
 * event aggregator.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using wellevia.Events;
using wellevia.Interfaces;
using wellevia.Logging;

namespace wellevia.Services;

internal class UtilsService : IUtilsService
{
    private readonly ILogger _log;
    private readonly IEventAggregator _eventAggregator;
    private readonly ITranslateService _translateService;
    private readonly IRsaService _rsaService;
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Product code that CheckForUpdates sends to the update endpoint.
    /// </summary>
    private readonly string _currentProductCode = "bttool-net10x64";
    private readonly string _currentProductName = "bttool";

    internal UtilsService(ILogger log, IEventAggregator eventAggregator, ITranslateService translateService, IRsaService rsaService, HttpClient httpClient, string currentFile, string currentFolder, int currentPid, string currentVersion)
    {
        _log = log;
        _eventAggregator = eventAggregator;
        _translateService = translateService;
        _rsaService = rsaService;
        _httpClient = httpClient;
        CurrentFile = currentFile;
        CurrentFolder = currentFolder;
        CurrentPid = currentPid;
        CurrentVersion = currentVersion;

        _eventAggregator.Subscribe<ProcessArgsEvent>(OnProcessArgsEvent);
        _eventAggregator.Subscribe<OpenHelpEvent>(OnOpenHelpEvent);
    }

    public string CurrentFile { get; private set; }
    public string CurrentFolder { get; private set; }
    public int CurrentPid { get; private set; }
    public string CurrentVersion { get; private set; }

    public string CurrentProductCode
    {
        get
        {
            return _currentProductCode;
        }
    }

    public string CurrentProductName
    {
        get
        {
            return _currentProductName;
        }
    }

    public HttpClient HttpClient
    {
        get
        {
            return _httpClient;
        }
    }

    public void Restart(int timeout, string parameter)
    {
        var info = new ProcessStartInfo
        {
            Arguments = $"/C timeout /T {timeout} & start \"\" \"{CurrentFile}\" {parameter}",
            WindowStyle = ProcessWindowStyle.Hidden,
            CreateNoWindow = true,
            FileName = Path.Combine(Environment.SystemDirectory, "cmd.exe")
        };
        Process.Start(info);
        Environment.Exit(0);
    }

    /// <summary>
    /// Shell execution opens a URL or document with its default handler. Disposing the Process
    /// object does not end the started program.
    /// </summary>
    public void Execute(string url)
    {
        using (var process = new Process())
        {
            process.StartInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = url
            };
            process.Start();
        }
    }

    /// <summary>
    /// Each flag is checked on its own, so several flags publish several show and tab events, in
    /// this order. With no arguments the main view is simply shown.
    /// </summary>
    private async void OnProcessArgsEvent(ProcessArgsEvent e)
    {
        if (e.Args.Length > 0)
        {
            IArgsService argsService = new ArgsService(e.Args);

            if (argsService.GetArgValue("-translate") != null)
            {
                _eventAggregator.Publish(new ShowMainViewEvent());
                _eventAggregator.Publish(new TabChangedEvent(Enums.TabType.Translation));
            }

            if (argsService.GetArgValue("-settings") != null)
            {
                _eventAggregator.Publish(new ShowMainViewEvent());
                _eventAggregator.Publish(new TabChangedEvent(Enums.TabType.Settings));
            }

            if (argsService.GetArgValue("-updates") != null)
            {
                _eventAggregator.Publish(new ShowMainViewEvent());
                _eventAggregator.Publish(new TabChangedEvent(Enums.TabType.Updates));
            }

            if (argsService.GetArgValue("-about") != null)
            {
                _eventAggregator.Publish(new ShowMainViewEvent());
                _eventAggregator.Publish(new TabChangedEvent(Enums.TabType.About));
            }

            if (argsService.GetArgValue("-sfile") != null)
            {
                var cmdTranslate = new TranslateOptions(argsService.GetArgValue("-sfile"), argsService.GetArgValue("-tfile"), argsService.GetArgValue("-scode"), argsService.GetArgValue("-tcode"));

                // A licensed silent run translates and ends the process without showing any
                // window. An unlicensed run only logs a warning and falls through to the
                // interactive path below.
                if (argsService.GetArgValue("-silent") != null)
                {
                    if (_rsaService.IsLicensed)
                    {
                        _log.Info("Silent translation was initiated.");
                        if (await _translateService.TranslateCmd(cmdTranslate))
                            _log.Info("Silent translation completed.");
                        else
                            _log.Warn("Silent translation could not complete.");
                        Environment.Exit(0);
                    }
                    else
                    {
                        _log.Warn("Silent translation is not available. This feature is available for registered users only.");
                    }
                }

                _eventAggregator.Publish(new ShowMainViewEvent());
                _eventAggregator.Publish(new TabChangedEvent(Enums.TabType.Translation));
                // The options object itself is published as an event, after the tab switch.
                _eventAggregator.Publish(cmdTranslate);
            }
        }
        else
        {
            _eventAggregator.Publish(new ShowMainViewEvent());
        }
    }

    /// <summary>
    /// Prefers the manual installed next to the executable. Otherwise it opens the online manual,
    /// with Section appended unchanged when it is not blank.
    /// </summary>
    private void OnOpenHelpEvent(OpenHelpEvent e)
    {
        var userManualFile = Path.Combine(CurrentFolder, "bttool.pdf");
        if (File.Exists(userManualFile))
        {
            Execute(userManualFile);
        }
        else
        {
            Execute(string.IsNullOrWhiteSpace(e.Section) ? "https://vendor.example/usermanuals/bttool.pdf" : "https://vendor.example/usermanuals/bttool.pdf" + e.Section);
        }
    }
}

using wellevia.Common;
using wellevia.Events;
using wellevia.Interfaces;
using wellevia.Logging;
using wellevia.Services;
using wellevia.Stubs;
using wellevia.ViewModels;
using Xunit;

namespace wellevia.Tests
{
    /// <summary>
    /// The program folder and TranslationService's language are shared by the whole run.
    /// </summary>
    [CollectionDefinition("Shared")]
    public class SharedCollection
    {
    }

    /// <summary>
    /// The services built as App.OnStartup builds them, in a temporary program folder, with the
    /// stand-ins behind the HttpClient, and the main view model as WindowService makes it.
    /// </summary>
    internal sealed class AppHost : IDisposable
    {
        internal AppHost(Func<string, HttpMessageHandler>? vendor = null)
        {
            Folder = Directory.CreateTempSubdirectory("bttool").FullName;
            // The program's folder, where bttool.xml and lang/ are read, is this folder too.
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", Folder + Path.DirectorySeparatorChar);
            Log = new Logger(Path.Combine(Folder, "bttool.log"), 42);
            Events = new EventAggregator();
            Events.Subscribe<object>(Published.Add);
            Data = new DataService(Log, Events);
            Events.Publish(new LoadDataEvent());
            Rsa = new RsaService(Log);
            Rsa.ValidateLicense(Data.Data.License);
            Translate = new TranslateService(Log, Data, new HttpClient(TranslateServer));
            Utils = new UtilsService(Log, Events, Translate, Rsa, new HttpClient(vendor?.Invoke(Folder) ?? new VendorServer(Folder, "1.0.0.0", 1, 0)), Path.Combine(Folder, "bttool.exe"), Folder, 42, "1.0.0.0");
            Update = new UpdateService(Log, Events, Data, Utils, Rsa);
            Main = new MainViewModel(Log, Events, Data, Dialog, Utils, Rsa, Update, Translate);
        }

        internal string Folder { get; }
        internal Logger Log { get; }
        internal EventAggregator Events { get; }
        internal List<object> Published { get; } = [];
        internal DataService Data { get; }
        internal RsaService Rsa { get; }
        internal TranslateServer TranslateServer { get; } = new();
        internal TranslateService Translate { get; }
        internal UtilsService Utils { get; }
        internal UpdateService Update { get; }
        internal FakeDialog Dialog { get; } = new();
        internal MainViewModel Main { get; }

        /// <summary>
        /// The page of a tab, as the window shows it when the tab is selected.
        /// </summary>
        internal T Page<T>(Enums.TabType tab)
        {
            Events.Publish(new TabChangedEvent(tab));
            return (T)Main.CurrentPage;
        }

        /// <summary>
        /// Runs the action and waits for the first event of type T that matches.
        /// </summary>
        internal async Task<T> Next<T>(Action action, Func<T, bool>? match = null)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var token = Events.Subscribe<T>(e =>
            {
                if (match?.Invoke(e) ?? true)
                {
                    result.TrySetResult(e);
                }
            });
            action();
            try
            {
                return await result.Task.WaitAsync(TimeSpan.FromSeconds(20));
            }
            finally
            {
                Events.Unsubscribe(token);
            }
        }

        /// <summary>
        /// Runs the action and waits until the busy indicator is turned off again.
        /// </summary>
        internal Task UntilIdle(Action action)
        {
            return Next<SetBusyStateEvent>(action, e => !e.IsBusy);
        }

        internal string WriteFile(string name, string text)
        {
            var file = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, text);
            return file;
        }

        public void Dispose()
        {
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", null);
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Answers the file dialogs with the paths queued by the test.
    /// </summary>
    internal class FakeDialog : IDialogService
    {
        internal Queue<string> Paths { get; } = new();

        public string BrowseForFile(string filter, string title, string directory) => Paths.Dequeue();

        public string SaveFileLocation(string filter, string title, string directory, string fileName) => Paths.Dequeue();
    }
}

/*
 * Tests of startup and of the shared plumbing. Command-line arguments arrive as ProcessArgsEvent
 * and are read by ArgsService. Settings round-trip through DataService's config file.
 * MainViewModel reacts to tab, titlebar, modal, help and theme events, the Logger filters by level
 * and reports failed writes, and EventAggregator delivers to base-type subscribers. Most tests use
 * an AppHost, whose Published list sees every event because it subscribes to object.
 */
using wellevia.Common;
using wellevia.Enums;
using wellevia.Events;
using wellevia.Logging;
using wellevia.Services;
using wellevia.ViewModels;
using Xunit;

namespace wellevia.Tests
{
    [Collection("Shared")]
    public class StartupTests
    {
        [Fact]
        public void CommandLineOpensTheMainWindowAtTheTabItNames()
        {
            using var host = new AppHost();

            // Clearing drops the events of the host's own startup, so the order asserted below
            // counts only what this argument list causes.
            host.Published.Clear();
            host.Events.Publish(new ProcessArgsEvent(["-settings"]));
            // "-settings" names a tab, so the main view is shown first and then a TabChangedEvent
            // selects the Settings tab.
            Assert.Equal([typeof(ProcessArgsEvent), typeof(ShowMainViewEvent), typeof(TabChangedEvent)], host.Published.Select(x => x.GetType()));
            Assert.Equal(TabType.Settings, host.Main.SelectedTab.Type);
            Assert.IsType<SettingsViewModel>(host.Main.CurrentPage);

            host.Published.Clear();
            host.Events.Publish(new ProcessArgsEvent([]));
            // With no arguments, only the main view is shown and no tab change follows.
            Assert.Equal([typeof(ProcessArgsEvent), typeof(ShowMainViewEvent)], host.Published.Select(x => x.GetType()));
        }

        [Fact]
        public void ArgumentsGiveValuesFlagsAndNothingForMissingNames()
        {
            // Forwarded arguments are split on single spaces, so two spaces leave an empty entry.
            var args = new ArgsService("-sfile a.ini  -silent -tcode de".Split(' '));

            Assert.Equal("a.ini", args.GetArgValue("-sfile"));
            // A name followed directly by another name is a flag, and it gives an empty string
            // rather than null.
            Assert.Equal(string.Empty, args.GetArgValue("-silent"));
            Assert.Equal("de", args.GetArgValue("-tcode"));
            // A name that is absent gives null, which tells it apart from the flag above.
            Assert.Null(args.GetArgValue("-scode"));
            // Joining the values again drops the empty entry, so the double space is gone.
            Assert.Equal("-sfile a.ini -silent -tcode de", args.GetArgValues());
        }

        [Fact]
        public void SettingsAreSavedAndLoadedAgainAndABrokenFileGivesTheDefaults()
        {
            using var host = new AppHost();
            host.Data.Data.Settings.FontSize = 20;
            host.Data.Data.Settings.Sections = "101";
            // SaveDataEvent writes the config file. A second DataService with its own aggregator
            // reads the file back on LoadDataEvent, so the values can only come from the disk.
            host.Events.Publish(new SaveDataEvent());

            var events = new EventAggregator();
            var loaded = new DataService(host.Log, events);
            events.Publish(new LoadDataEvent());
            Assert.Equal(20, loaded.Data.Settings.FontSize);
            Assert.Equal("101", loaded.Data.Settings.Sections);

            // XML that is not closed cannot be parsed, and the load falls back to the defaults,
            // where FontSize is 12.
            File.WriteAllText(host.Data.ConfigFilePath, "<bttool><Settings>");
            var broken = new DataService(host.Log, events);
            events.Publish(new LoadDataEvent());
            Assert.Equal(12, broken.Data.Settings.FontSize);
        }

        [Fact]
        public void MainWindowFollowsTabTitleAndModalEvents()
        {
            using var host = new AppHost();
            var main = host.Main;
            // There is one tab for each TabType, in the enum's order.
            Assert.Equal(Enum.GetValues<TabType>(), main.Tabs.Select(x => x.Type));

            host.Events.Publish(new TabChangedEvent(TabType.About));
            Assert.IsType<AboutViewModel>(main.CurrentPage);
            Assert.Equal([TabType.About], main.Tabs.Where(x => x.IsSelected).Select(x => x.Type));

            host.Events.Publish(new TitlebarMessageEvent("Read only mode!"));
            Assert.Equal("Read only mode!", main.TitlebarMessage);

            var dialog = new MessageViewModel(host.Events, ConfirmationType.ExitWithoutSave);
            host.Events.Publish(new ModalOpenEvent(dialog));
            Assert.True(main.IsModalOpen);
            // A close event whose sender is not the open dialog leaves that dialog as the modal.
            host.Events.Publish(new ModalCloseEvent(new object(), true));
            Assert.Same(dialog, main.ModalViewModel);
            dialog.NoCommand.Execute(null);
            Assert.False(main.IsModalOpen);

            // UtilsService would open the manual, which this machine cannot show.
            var events = new EventAggregator();
            var help = new List<OpenHelpEvent>();
            events.Subscribe<OpenHelpEvent>(help.Add);
            // A fresh MainViewModel asks for the #Translation section of the manual.
            new MainViewModel(host.Log, events, host.Data, host.Dialog, host.Utils, host.Rsa, host.Update, host.Translate).HelpCommand.Execute(null);
            Assert.Equal("#Translation", help.Single().Section);

            main.SwitchThemeCommand.Execute(null);
            // Switching publishes one ThemeChanged event and stores the same value in the
            // settings, and here both end up false.
            Assert.False(host.Published.OfType<ThemeChanged>().Single().IsDarkMode);
            Assert.False(host.Data.Data.Settings.DarkMode);
        }

        [Fact]
        public async Task LoggerWritesOnlyWhatItsLevelAllowsAndReportsAFailedWrite()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            try
            {
                // The 7 is printed in each line, padded to five columns, as the asserted "[    7]"
                // shows.
                var log = new Logger(file, 7);
                // A new Logger drops even errors until a level is set.
                log.Error("none");
                log.LogLevel = LogLevel.Errors;
                // At Errors, Info is dropped but Warn is still written.
                log.Info("info at errors");
                log.Warn("warn at errors");
                log.LogLevel = LogLevel.All;
                log.Info("info at all");
                // The writer keeps the order of the queue, so once the last line stands the
                // others would stand before it.
                await WaitUntil(() => File.Exists(file) && File.ReadAllText(file).Contains("info at all"));
                var text = File.ReadAllText(file);
                Assert.DoesNotContain("none", text);
                Assert.DoesNotContain("info at errors", text);
                Assert.Contains("[    7] [WARN] warn at errors", text);

                var failed = new TaskCompletionSource<string>();
                // This path runs through the log file as if it were a folder, so no write can
                // succeed, and LogFailure hands over the error text.
                var readOnly = new Logger(Path.Combine(file, "missing", "bttool.log"), 7) { LogLevel = LogLevel.Errors };
                readOnly.LogFailure += (s, e) => failed.TrySetResult(e.Error);
                readOnly.Error("lost");
                // Lines are written in the background, so the failure is awaited with a timeout.
                Assert.NotEmpty(await failed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void EventsReachBaseTypeSubscribersUntilUnsubscribed()
        {
            var events = new EventAggregator();
            var received = new List<object>();
            var token = events.Subscribe<object>(received.Add);

            events.Publish(new ShowMainViewEvent());
            events.Unsubscribe(token);
            events.Publish(new ShowMainViewEvent());

            // Only the publish before Unsubscribe arrived.
            Assert.Single(received);
        }

        internal static async Task WaitUntil(Func<bool> condition)
        {
            // It polls every 50 ms up to 200 times, about 10 seconds, then checks once more so
            // that a timeout fails the test.
            for (var i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }
    }
}

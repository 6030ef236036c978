/*
 * Tests of translating language files. TranslateService opens a source and a target .ini, pairs
 * their rows by key, and sends only the missing values to TranslateServer, whose Queries list
 * records each q. TranslateServer answers each sentence as "[tl] sentence". The service's
 * TranslationItems are what TranslationViewModel shows. The tests drive it through the tab,
 * through the command line and directly.
 */
using wellevia.Enums;
using wellevia.Events;
using wellevia.ViewModels;
using Xunit;

namespace wellevia.Tests
{
    [Collection("Shared")]
    public class TranslationTests
    {
        /// <summary>
        /// This gives five rows with indexes 0 to 4: a comment, a value of two sentences, Bye, a
        /// blank line, and Kept, which the target files already have.
        /// </summary>
        private const string Source = "; English\nHello=Hello world. How are you?\nBye=Good bye\n\nKept=Stay";

        [Fact]
        public async Task TabOpensBothFilesTranslatesTheMissingRowsAndSavesTheTarget()
        {
            using var host = new AppHost();
            var page = host.Page<TranslationViewModel>(TabType.Translation);
            host.Dialog.Paths.Enqueue(host.WriteFile("en.ini", Source));
            host.Dialog.Paths.Enqueue(host.WriteFile("de.ini", "Kept=Bleib"));

            page.OpenCommand.Execute("Source");
            page.OpenCommand.Execute("Target");
            Assert.False(page.HasChanges);
            page.TargetLanguageCode = "de";
            page.ShowUntranslatedOnly = true;
            // Only Hello and Bye lack a target value, so the comment, blank and Kept rows are
            // hidden.
            Assert.Equal(["Hello", "Bye"], page.Items.Select(x => x.Key));

            await host.UntilIdle(() => page.TranslateCommand.Execute(null));
            Assert.True(page.HasChanges);
            // Every row now has a target value, so the untranslated-only filter shows nothing.
            Assert.Empty(page.Items);
            page.SaveCommand.Execute("Target");

            Assert.False(page.HasChanges);
            // The saved target follows the source's layout: the comment line is copied as it is,
            // the blank line stays, and Kept keeps the target's value. Each sentence comes back
            // with its own [de] prefix.
            Assert.Equal("; English\nHello=[de] Hello world. [de] How are you?\nBye=[de] Good bye\n\nKept=Bleib", File.ReadAllText(Path.Combine(host.Folder, "de.ini")).ReplaceLineEndings("\n"));

            // A save as that cannot write keeps the changes marked unsaved.
            page.ShowUntranslatedOnly = false;
            page.Items.Last().TargetValue = "Bleiben";
            // The folder "missing" does not exist, so the write fails.
            host.Dialog.Paths.Enqueue(Path.Combine(host.Folder, "missing", "de.ini"));
            page.SaveAsCommand.Execute("Target");
            Assert.True(page.HasChanges);
        }

        [Fact]
        public async Task CommandLineTranslatesIntoTheTargetLanguageItNames()
        {
            using var host = new AppHost();
            var source = host.WriteFile("en.ini", "Hello=Hello");
            var target = Path.Combine(host.Folder, "fr.ini");

            // The four arguments make the program translate and save without any dialog, switch to
            // the Translation tab and leave nothing unsaved.
            await host.UntilIdle(() => host.Events.Publish(new ProcessArgsEvent(["-sfile", source, "-tfile", target, "-scode", "en", "-tcode", "fr"])));

            Assert.Equal("Hello=[fr] Hello", File.ReadAllText(target));
            Assert.Equal(TabType.Translation, host.Main.SelectedTab.Type);
            Assert.False(host.Main.HasUnsavedChanges);

            // A source that exists but cannot be read leaves the target as it was.
            using (File.Open(source, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // FileShare.None locks the source, so reading it fails while this handle is open.
                await host.UntilIdle(() => host.Events.Publish(new ProcessArgsEvent(["-sfile", source, "-tfile", target, "-scode", "en", "-tcode", "fr"])));
            }
            Assert.Equal("Hello=[fr] Hello", File.ReadAllText(target));
        }

        [Fact]
        public async Task RowsAddedAndRemovedKeepTheirIndexAndMarkUnsavedChanges()
        {
            using var host = new AppHost();
            var page = host.Page<TranslationViewModel>(TabType.Translation);
            host.Dialog.Paths.Enqueue(host.WriteFile("en.ini", "A=a\nB=b"));
            page.OpenCommand.Execute("Source");

            page.SelectedItem = page.Items.First();
            page.AddCommand.Execute(null);
            Assert.True(host.Main.HasUnsavedChanges);
            Assert.Equal(["A", null, "B"], page.Items.Select(x => x.Key));
            // The rows are numbered again after each insert or removal, so Index always runs from
            // 0.
            Assert.Equal([0, 1, 2], page.Items.Select(x => x.Index));

            page.SelectedItem = page.Items.First();
            page.RemoveCommand.Execute(null);
            Assert.Equal([null, "B"], page.Items.Select(x => x.Key));
            Assert.Equal([0, 1], page.Items.Select(x => x.Index));

            // Closing now asks first; yes closes the dialog with true.
            var question = new MessageViewModel(host.Events, ConfirmationType.ExitWithoutSave);
            // Next subscribes before running the action, so the ModalCloseEvent that YesCommand
            // publishes is caught.
            var answer = await host.Next<ModalCloseEvent>(() => question.YesCommand.Execute(null));
            Assert.True(answer.Result);
        }

        [Fact]
        public async Task CommentsAreCopiedAndNeverSentAndListedIndexesAreTranslatedAgain()
        {
            using var host = new AppHost();
            host.Translate.OpenFile(host.WriteFile("en.ini", Source), true);
            host.Translate.OpenFile(host.WriteFile("de.ini", "Bye=Tschuess\nKept=Bleib"), false);
            host.Translate.TargetLanguageCode = "de";
            // This is a comma list of row indexes: 0 is the comment row and 2 is Bye, which the
            // target already has.
            host.Data.Data.Settings.AlwaysTranslateIndexes = "0,2";

            await host.Translate.Translate();

            // The comment row is not sent although it is listed. Bye is sent again despite its
            // existing target. Kept, at index 4, is not listed and is not sent.
            Assert.Equal(["Hello world. How are you?", "Good bye"], host.TranslateServer.Queries);
            Assert.Equal(["; English", "[de] Hello world. [de] How are you?", "[de] Good bye", null, "Bleib"], host.Translate.TranslationItems.Select(x => x.TargetValue));
        }

        [Fact]
        public async Task AConnectionFailureSkipsTheRemainingRowsUntilTheNextRun()
        {
            using var host = new AppHost();
            host.Translate.OpenFile(host.WriteFile("en.ini", Source), true);
            host.TranslateServer.Offline = true;

            await host.Translate.Translate();
            Assert.Single(host.TranslateServer.Queries);
            // Rows whose Key is empty are left out, and every keyed row stays untranslated.
            Assert.All(host.Translate.TranslationItems.Where(x => x.Key != string.Empty), x => Assert.Null(x.TargetValue));

            host.TranslateServer.Offline = false;
            await host.Translate.Translate();
            // The failed query counts as 1, and the next run sends Hello, Bye and Kept, which
            // makes 4.
            Assert.Equal(4, host.TranslateServer.Queries.Count);
        }

        [Fact]
        public void TargetLinesAreMatchedByKey()
        {
            using var host = new AppHost();
            host.Translate.OpenFile(host.WriteFile("en.ini", Source), true);
            host.Translate.OpenFile(host.WriteFile("de.ini", "; Deutsch\nKept=Bleib\nUnknown=x\nHello=Hallo=Welt\nBye=Tschuess "), false);

            // Unknown has no source row and is dropped. Hello=Hallo=Welt has two equals signs, so
            // Hello stays null. The space after Tschuess is trimmed, and the target's own comment
            // fills the comment row.
            Assert.Equal(["; Deutsch", null, "Tschuess", null, "Bleib"], host.Translate.TranslationItems.Select(x => x.TargetValue));
        }
    }
}

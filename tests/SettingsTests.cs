using wellevia.Enums;
using wellevia.Events;
using wellevia.Logging;
using wellevia.Services;
using wellevia.ViewModels;
using Xunit;

namespace wellevia.Tests
{
    [Collection("Shared")]
    public class SettingsTests
    {
        /// <summary>
        /// Runs the test with lang/de-DE.ini in the program folder, and English again after.
        /// </summary>
        private static void WithGermanFile(Action<AppHost> test)
        {
            using var host = new AppHost();
            // Each line tries one parsing rule checked below: spaces around = are trimmed, ;Save
            // is a comment line, Unknown is not a known key, Open= has no text, and Add=Neu=Zeile
            // has two equals signs.
            host.WriteFile("lang/de-DE.ini", "; 1.0.0\nLanguageName=Deutsch\nLanguageCode=de-DE\nTranslate = Übersetzen\n;Save=Sichern\nUnknown=Unbekannt\nOpen=\nAdd=Neu=Zeile\n");
            try
            {
                test(host);
            }
            finally
            {
                // This runs in a finally, so an assertion that throws still leaves later tests in
                // English.
                TranslationService.LanguageCode = "en-US";
            }
        }

        [Fact]
        public void ChosenLanguageGivesTheTextsOfItsFileAndEnglishGivesTheDefaults() => WithGermanFile(host =>
        {
            var page = host.Page<SettingsViewModel>(TabType.Settings);
            // English is listed without any file, and Deutsch comes from the LanguageName line of
            // the file written above.
            Assert.Equal(["English", "Deutsch"], page.Languages.Select(x => x.Name));

            page.SelectedLanguage = page.Languages[1];
            // The choice is stored as the file's LanguageCode, and GetValue switches to that
            // file's texts at once.
            Assert.Equal("de-DE", host.Data.Data.Settings.Language);
            Assert.Equal("Übersetzen", TranslationService.GetValue("Translate"));

            page.SelectedLanguage = page.Languages[0];
            Assert.Equal("Translate", TranslationService.GetValue("Translate"));
        });

        [Fact]
        public void LanguageFilesReplaceOnlyKnownKeysWithTextFromLinesWithOneEqualsSign() => WithGermanFile(_ =>
        {
            TranslationService.LanguageCode = "de-DE";

            Assert.Equal("Save", TranslationService.GetValue("Save"));
            // A key the program does not know gives null, while the rejected lines for Save, Open
            // and Add fall back to the English default.
            Assert.Null(TranslationService.GetValue("Unknown"));
            Assert.Equal("Open", TranslationService.GetValue("Open"));
            Assert.Equal("Add", TranslationService.GetValue("Add"));
        });

        [Fact]
        public void LogLevelReachesTheLoggerAndUseGpuTheRenderingMode()
        {
            using var host = new AppHost();
            var page = host.Page<SettingsViewModel>(TabType.Settings);

            page.LogLevel = (int)LogLevel.All;
            page.Settings.UseGpu = false;

            Assert.Equal(LogLevel.All, host.Log.LogLevel);
            // The setting keeps the enum as its number, and LogLevel.All is stored as 2.
            Assert.Equal(2, host.Data.Data.Settings.LogLevel);
            // Single() also shows that the switch publishes exactly one rendering event.
            Assert.False(host.Published.OfType<SetRenderingModeEvent>().Single().UseGpu);
        }

        [Fact]
        public void ColourDialogKeepsChannelsAndHexInStepAndOkAppliesTheColour()
        {
            using var host = new AppHost();
            host.Page<SettingsViewModel>(TabType.Settings).ChangeColorCommand.Execute(null);
            var dialog = Assert.IsType<ColorSelectorViewModel>(host.Main.ModalViewModel);
            Assert.Equal((255, 50, 140, 255), (dialog.Alpha, dialog.Red, dialog.Green, dialog.Blue));

            dialog.Red = 16;
            dialog.Alpha = 128;
            // The hex text is #AARRGGBB: alpha 128 is 80, red 16 is 10, and green 140 and blue 255
            // stay 8C and FF.
            Assert.Equal("#80108CFF", dialog.HexColor);
            dialog.HexColor = "#FF00FF00";
            Assert.Equal((255, 0, 255, 0), (dialog.Alpha, dialog.Red, dialog.Green, dialog.Blue));
            dialog.HexColor = "#GG00FF00";
            // Text with a digit that is not hex is refused, and the last valid colour stays.
            Assert.Equal("#FF00FF00", dialog.HexColor);

            dialog.OkCommand.Execute(null);
            Assert.Equal("#FF00FF00", host.Published.OfType<AccentColorChanged>().Single().HexColor);
            Assert.Equal("#FF00FF00", host.Data.Data.Settings.AccentColor);
            Assert.False(host.Main.IsModalOpen);
        }
    }
}

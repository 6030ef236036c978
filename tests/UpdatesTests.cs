using System.Text;
using wellevia.Data;
using wellevia.Enums;
using wellevia.Events;
using wellevia.Stubs;
using wellevia.ViewModels;
using Xunit;

namespace wellevia.Tests
{
    [Collection("Shared")]
    public class UpdatesTests
    {
        /// <summary>
        /// A program folder beside a served folder, on a server with the given version and seats.
        /// </summary>
        private static AppHost Host(string version, int seatsAvailable, int seatsUsed)
        {
            // The served copies sit in a subfolder, so none of them counts as installed.
            return new AppHost(folder =>
            {
                var served = Directory.CreateDirectory(Path.Combine(folder, "served")).FullName;
                File.WriteAllText(Path.Combine(served, "bttool.exe"), "program");
                // VendorServer reads a language file's version from its first line and its
                // description from LanguageName.
                File.WriteAllText(Path.Combine(served, "de-DE.ini"), "; 1.2.0\nLanguageName=Deutsch");
                File.WriteAllText(Path.Combine(served, "fr-FR.ini"), "; 1.3.0\nLanguageName=Français");
                File.WriteAllText(Path.Combine(served, "bttool.pdf"), "%PDF\n(https://vendor.example/pdfversion__1.1__)");
                return new VendorServer(served, version, seatsAvailable, seatsUsed);
            });
        }

        [Fact]
        public async Task UpdatesTabListsServerAndLocalVersionsAndDownloadsTheSelectedFiles()
        {
            using var host = Host("1.1.0.0", 5, 1);
            host.WriteFile("lang/fr-FR.ini", "; 1.1.0\nLanguageName=Français");
            host.WriteFile("bttool.pdf", "%PDF\n(https://vendor.example/pdfversion__1.1__)");
            var page = host.Page<UpdatesViewModel>(TabType.Updates);

            await host.UntilIdle(() => page.CheckForUpdatesCommand.Execute(null));

            // Each row shows the name, the server version, the local version and whether it is
            // preselected. A newer program or language file is preselected, a missing one shows
            // "Not installed" and is not, and an equal manual is not.
            Assert.Equal(
                ["bttool.exe 1.1.0.0 1.0.0.0 True", "bttool.pdf 1.1 1.1 False", "de-DE.ini 1.2.0 Not installed False", "fr-FR.ini 1.3.0 1.1.0 True"],
                page.Items.Select(x => $"{x.Name} {x.Version} {x.LocalVersion} {x.IsSelected}"));
            Assert.Equal("Translation file for Deutsch", page.Items[2].Description);
            Assert.True(page.NewVersionAvailable);

            page.Items[0].IsSelected = false;
            page.Items[2].IsSelected = true;
            // With the program deselected and de-DE added, the download writes both language files
            // into lang/ and no bttool.exe.
            await host.UntilIdle(() => page.DownloadCommand.Execute(null));
            // The list is rebuilt after the download, so this waits until fr-FR, now current, is
            // no longer preselected.
            await StartupTests.WaitUntil(() => page.Items.Count == 4 && !page.Items[3].IsSelected);

            Assert.Equal("; 1.3.0\nLanguageName=Français", File.ReadAllText(Path.Combine(host.Folder, "lang", "fr-FR.ini")));
            Assert.Equal("; 1.2.0\nLanguageName=Deutsch", File.ReadAllText(Path.Combine(host.Folder, "lang", "de-DE.ini")));
            Assert.False(File.Exists(Path.Combine(host.Folder, "bttool.exe")));
            // The Settings tab now lists the downloaded language too.
            Assert.Equal(["Deutsch", "English", "Français"], host.Page<SettingsViewModel>(TabType.Settings).Languages.Select(x => x.Name).Order());
        }

        [Fact]
        public async Task NewerServerVersionIsAnnouncedInTheTitleBar()
        {
            using var host = Host("1.1.0.0", 5, 1);

            await host.Next<TitlebarMessageEvent>(() => host.Update.CheckNewVersion(0));

            Assert.Equal("New version available: 1.1.0.0", host.Main.TitlebarMessage);
        }

        [Fact]
        public async Task LicenceCanRegisterOnlyWhileSeatsAreFree()
        {
            var licence = new LicenseData { Email = "user@example.com" };
            using (var free = Host("1.0.0.0", 2, 1))
            {
                // Registering is allowed while the used seats (1) are fewer than the available
                // seats (2), and refused at 2 of 2.
                Assert.True(await free.Update.CanRegister(licence));
            }
            using var full = Host("1.0.0.0", 2, 2);
            Assert.False(await full.Update.CanRegister(licence));
        }

        [Fact]
        public async Task ForgedLicenceIsRefusedAndNotSaved()
        {
            using var host = Host("1.0.0.0", 2, 1);
            host.Page<AboutViewModel>(TabType.About).ApplyLicenseCommand.Execute(null);
            var dialog = Assert.IsType<LicenseViewModel>(host.Main.ModalViewModel);
            var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("1|user@example.com|2099-12-31|" + new string('M', 200)));
            // The licence is base64 of a payload of pipe-separated fields, then a pipe, then a
            // base64 signature of 256 zero bytes.
            dialog.LicenseText = Convert.ToBase64String(Encoding.UTF8.GetBytes(payload + "|" + Convert.ToBase64String(new byte[256])));

            await dialog.Apply();

            Assert.True(dialog.HasError);
            Assert.Same(dialog, host.Main.ModalViewModel);
            Assert.True(string.IsNullOrEmpty(host.Data.Data.License));
            Assert.False(host.Rsa.IsLicensed);
            // Refusing a licence keeps the dialog open, stores nothing and publishes no
            // SaveDataEvent.
            Assert.Empty(host.Published.OfType<SaveDataEvent>());
        }
    }
}

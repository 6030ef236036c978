/*
 * Asks a remote update endpoint about the product, parses its XML reply into a Product, and uses
 * it for version checks, update items and license-seat decisions. Every request goes through
 * GetProductUpdateResponse, and GetProductFromXml parses the reply. CheckNewVersion and
 * CheckForUpdates both end in ValidateProduct, which may drop the stored license and schedule
 * another check. DownloadUpdates takes the items built by CheckForUpdates and relies on their
 * Source and Destination.
 */
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using wellevia.Data;
using wellevia.Events;
using wellevia.Interfaces;
using wellevia.Logging;

namespace wellevia.Services;

internal class UpdateService(ILogger log, IEventAggregator eventAggregator, IDataService dataService, IUtilsService utilsService, IRsaService rsaService) : IUpdateService
{
    private readonly ILogger _log = log;
    private readonly IEventAggregator _eventAggregator = eventAggregator;
    private readonly IUtilsService _utilsService = utilsService;
    private readonly IRsaService _rsaService = rsaService;
    private readonly IDataService _dataService = dataService;
    private readonly string _noVersion = "0.0.0.0";

    /// <summary>
    /// CheckNewVersion resets this to false after publishing the titlebar notice, so it stays true
    /// only when the CheckUpdates setting is off.
    /// </summary>
    public bool NewVersionAvailable { get; set; }

    /// <summary>
    /// Fire-and-forget check that returns no task. The delay is in milliseconds and is applied only
    /// when positive. It always queries the fixed automatic product code rather than
    /// CurrentProductCode. Any failure, including network or XML errors, is logged as a warning and
    /// does not reach the caller.
    /// </summary>
    public async void CheckNewVersion(int delay)
    {
        await Task.Run(async () =>
        {
            if (delay > 0)
            {
                await Task.Delay(delay);
            }

            try
            {
                var productXml = await GetProductUpdateResponse("bttool_auto", _rsaService.IsLicensed ? _rsaService.LicenseData?.Email : string.Empty);
                if (productXml != null)
                {
                    var product = GetProductFromXml(productXml);
                    if (product != null)
                    {
                        NewVersionAvailable = new Version(product.Version).CompareTo(new Version(_utilsService.CurrentVersion)) > 0;
                        // Runs whether or not a newer version exists, so seat overuse is checked
                        // on every parsed response.
                        ValidateProduct(product);

                        if (_dataService.Data.Settings.CheckUpdates && NewVersionAvailable)
                        {
                            // After the notice is published, readers of NewVersionAvailable see
                            // false.
                            NewVersionAvailable = false;
                            _eventAggregator.Publish(new TitlebarMessageEvent(TranslationService.GetValue("NewVersionAvailable") + ": " + product.Version));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Could not check for updates", ex);
            }
        });
    }

    /// <summary>
    /// Nothing is caught here, so request, parse and version-format errors surface through the
    /// returned task. A null response yields an empty list.
    /// </summary>
    public async Task<IEnumerable<Item>> CheckForUpdates()
    {
        var items = new List<Item>();

        await Task.Run(async () =>
        {
            var productXml = await GetProductUpdateResponse(_utilsService.CurrentProductCode, _rsaService.IsLicensed ? _rsaService.LicenseData?.Email : string.Empty);
            if (productXml != null)
            {
                var product = GetProductFromXml(productXml);
                if (product != null)
                {
                    foreach (var item in product.Items)
                    {
                        // Size is expected as a number, a space and a unit, e.g. "1532 KB" gives
                        // 1532. Text without a leading integer makes int.Parse throw.
                        item.SizeInt = int.Parse(item.Size.Split(' ')[0]);
                        var fileName = Path.GetFileName(item.Name);
                        // Items without their own version inherit the product version, so the
                        // comparisons below have a value to parse.
                        if (string.IsNullOrWhiteSpace(item.Version))
                            item.Version = product.Version;

                        // Items with other extensions get no Source, Destination or description,
                        // but they are still added to the list.
                        switch (Path.GetExtension(item.Name))
                        {
                            case ".exe":
                                // The parts are joined by plain concatenation, so Url and the path
                                // fields must carry their own separators.
                                item.Source = new Uri(product.Url + product.PathExe + item.Name);
                                // DownloadUpdates does not use this Destination for the
                                // executable; it replaces CurrentFile directly.
                                item.Destination = Path.Combine(_utilsService.CurrentFolder, fileName);
                                item.Description = TranslationService.GetValue("MainExecutableFile");
                                item.IsSelected = new Version(product.Version).CompareTo(new Version(_utilsService.CurrentVersion)) > 0;
                                item.LocalVersion = _utilsService.CurrentVersion;
                                break;
                            case ".ini":
                                item.Source = new Uri(product.Url + product.PathIni + item.Name);
                                item.Destination = Path.Combine(_utilsService.CurrentFolder, "lang", fileName);
                                item.Description = TranslationService.GetValue("TranslationFileFor") + " " + item.Desc;
                                if (File.Exists(item.Destination))
                                {
                                    item.LocalVersion = GetLanguageFileVersion(item.Destination);
                                    item.IsSelected = new Version(item.Version).CompareTo(new Version(item.LocalVersion)) > 0;
                                }
                                else
                                {
                                    // A missing file gets a translated label instead of a version,
                                    // and IsSelected is left unchanged.
                                    item.LocalVersion = TranslationService.GetValue("NotInstalled");
                                }
                                break;
                            case ".pdf":
                                item.Source = new Uri(product.Url + product.PathPdf + item.Name);
                                item.Destination = Path.Combine(_utilsService.CurrentFolder, fileName);
                                item.Description = TranslationService.GetValue("UserManual");
                                if (File.Exists(item.Destination))
                                {
                                    item.LocalVersion = GetUserManualFileVersion(item.Destination);
                                    item.IsSelected = new Version(item.Version).CompareTo(new Version(item.LocalVersion)) > 0;
                                }
                                else
                                {
                                    item.LocalVersion = TranslationService.GetValue("NotInstalled");
                                }
                                break;
                        }

                        items.Add(item);
                    }

                    // Runs after all items are built, so a license removal here does not change
                    // the returned list.
                    ValidateProduct(product);
                }
            }
        });

        return items;
    }

    /// <summary>
    /// Downloads and writes the items one after another. Any error stops the loop and propagates,
    /// and items written before it stay on disk. Returns true only if the executable was replaced.
    /// </summary>
    public async Task<bool> DownloadUpdates(IEnumerable<Item> items)
    {
        var restartRequired = false;

        await Task.Run(async () =>
        {
            foreach (var item in items)
            {
                var file = await _utilsService.HttpClient.GetByteArrayAsync(item.Source);
                switch (Path.GetExtension(item.Name))
                {
                    case ".exe":
                        // The new executable is written under a temporary name first. The running
                        // file is then moved to a backup name and the new file renamed into its
                        // place, because Windows allows a running executable to be renamed but not
                        // overwritten.
                        var executableFile = Path.Combine(_utilsService.CurrentFolder, "bttoolnew.bak");
                        File.WriteAllBytes(executableFile, file);
                        File.Move(_utilsService.CurrentFile, Path.Combine(_utilsService.CurrentFolder, "bttool.bak"));
                        File.Move(executableFile, _utilsService.CurrentFile);
                        restartRequired = true;
                        break;
                    case ".ini":
                        // Destination points inside the lang folder, which may not exist yet; an
                        // existing folder is left as it is.
                        Directory.CreateDirectory(Path.Combine(_utilsService.CurrentFolder, "lang"));
                        File.WriteAllBytes(item.Destination, file);
                        break;
                    case ".pdf":
                        File.WriteAllBytes(item.Destination, file);
                        break;
                }
            }
        });

        return restartRequired;
    }

    /// <summary>
    /// Stays true unless the server reports used seats at or above available seats, e.g. LSU 3 with
    /// LSA 3 refuses another device. A failed request or parse, or a non-success status, also keeps
    /// true, so registration goes on to offline validation.
    /// </summary>
    public async Task<bool> CanRegister(LicenseData licenseData)
    {
        var canRegister = true;

        await Task.Run(async () =>
        {
            try
            {
                var responsePentagon = await GetProductUpdateResponse("bttool_auto", licenseData?.Email);
                if (responsePentagon != null)
                {
                    var product = GetProductFromXml(responsePentagon);
                    if (product != null && product.LSU >= product.LSA)
                    {
                        _log.Warn($"License is currently used on {product.LSU} devices. Available license seats is {product.LSA}. License can not be applied.");
                        canRegister = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Could not validate the license data online. Continuing with offline validation.", ex);
            }
        });

        return canRegister;
    }

    /// <summary>
    /// Without a machine id, only the product field is sent. Returns the body on success and null
    /// on a non-success status; transport exceptions propagate.
    /// </summary>
    private async Task<string> GetProductUpdateResponse(string product, string prodlic)
    {
        var values = new Dictionary<string, string> { { "product", product } };
        var machineId = GetId();
        if (!string.IsNullOrEmpty(machineId))
        {
            values.Add("machine_id", machineId);
            values.Add("machine_name", Environment.MachineName.ToString());
            values.Add("os_vers", Environment.OSVersion.ToString());
            values.Add("os_arch", RuntimeInformation.OSArchitecture.ToString());
            values.Add("net_vers", RuntimeInformation.FrameworkDescription.ToString());
            values.Add("prod_name", _utilsService.CurrentProductName);
            values.Add("prod_vers", _utilsService.CurrentVersion);
            values.Add("prod_arch", RuntimeInformation.ProcessArchitecture.ToString());
            values.Add("prod_lic", prodlic);
        }

        var content = new FormUrlEncodedContent(values);
        using (var response = await _utilsService.HttpClient.PostAsync("https://vendor.example/updates", content))
        {
            if (response.IsSuccessStatusCode)
            {
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        return null;
    }

    /// <summary>
    /// On any failure the raw server text is logged, and the bare throw rethrows the original
    /// exception with its stack.
    /// </summary>
    private Product GetProductFromXml(string xml)
    {
        try
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Product));
            using (System.IO.TextReader reader = new StringReader(xml))
            {
                return (Product)serializer.Deserialize(reader);
            }
        }
        catch
        {
            _log.Error("Server response: " + xml);
            throw;
        }
    }

    private string GetLanguageFileVersion(string file)
    {
        try
        {
            using (var sr = new StreamReader(file))
            {
                var line = sr.ReadLine();
                // Takes the first dotted number on the first line, e.g. "; Version 1.4.2" gives
                // "1.4.2". An empty file makes line null, and matching the fallback text returns
                // 0.0.0.0.
                var match = System.Text.RegularExpressions.Regex.Match(line ?? _noVersion, @"\d+(?:\.\d+)+");
                return match.Success ? match.Value : _noVersion;
            }
        }
        catch
        {
            return _noVersion;
        }
    }

    private string GetUserManualFileVersion(string file)
    {
        try
        {
            using (var sr = new StreamReader(file))
            {
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    // A marker at index 0 is not counted, because the check requires a position
                    // above 0.
                    if (line.IndexOf("https://vendor.example/pdfversion__") > 0)
                    {
                        var match = System.Text.RegularExpressions.Regex.Match(line ?? _noVersion, @"__\d+(?:\.\d+)+__");
                        return match.Success ? match.Value.Replace("__", string.Empty) : _noVersion;
                    }
                }
            }
        }
        catch
        {
            return _noVersion;
        }

        return _noVersion;
    }

    /// <summary>
    /// Hashes the decimal text of the C: volume serial number with SHA-1 and writes it as 40
    /// uppercase hex characters without dashes. Returns null when the call fails or throws, and
    /// then no machine fields are sent.
    /// </summary>
    private string GetId()
    {
        var volumeSerialNumber = (uint)0;
        var maximumComponentLength = (uint)0;
        var fileSystemFlags = (uint)0;
        try
        {
            if (GetVolumeInformation("C:\\", new System.Text.StringBuilder(255), 255, ref volumeSerialNumber, ref maximumComponentLength, ref fileSystemFlags, new System.Text.StringBuilder(255), 255))
            {
                using var sha = System.Security.Cryptography.SHA1.Create();
                return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(volumeSerialNumber.ToString()))).Replace("-", string.Empty) ?? "";
            }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Acts only when used seats exceed available seats and validation with an empty argument
    /// fails. It clears the stored license, requests a save, and schedules CheckNewVersion after
    /// 1000 ms, which repeats the query and this check.
    /// </summary>
    private void ValidateProduct(Product product)
    {
        if (product.LSU > product.LSA && !_rsaService.ValidateLicense(string.Empty))
        {
            _log.Warn($"License is currently used on {product.LSU} devices which is more than the allowed {product.LSA} license seats. License will be removed.");
            _dataService.Data.License = null;
            _eventAggregator.Publish(new SaveDataEvent());
            CheckNewVersion(1000);
        }
    }

    /// <summary>
    /// Only the serial number output of this Win32 volume query is used; both name buffers are
    /// discarded.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern bool GetVolumeInformation(string rootPathName, System.Text.StringBuilder volumeNameBuffer, int volumeNameSize, ref uint volumeSerialNumber, ref uint maximumComponentLength, ref uint fileSystemFlags, System.Text.StringBuilder fileSystemNameBuffer, int nFileSystemNameSize);
}

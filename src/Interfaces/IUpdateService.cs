/*
 * Contract for update work: a new-version flag and check, listing available Items, downloading
 * chosen ones, and asking whether a LicenseData may register.
 */
using wellevia.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace wellevia.Interfaces
{
    internal interface IUpdateService
    {
        bool NewVersionAvailable { get; set; }

        void CheckNewVersion(int delay);

        Task<IEnumerable<wellevia.Data.Item>> CheckForUpdates();

        Task<bool> DownloadUpdates(IEnumerable<Item> items);

        Task<bool> CanRegister(LicenseData licenseData);
    }
}

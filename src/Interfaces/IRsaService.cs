/*
 * Contract for checking license text and reading its LicenseData, plus the current licensed state.
 */
namespace wellevia.Interfaces
{
    internal interface IRsaService
    {
        bool ValidateLicense(string licenseText);

        wellevia.Data.LicenseData GetLicenseData(string licenseText);

        bool IsLicensed { get; }

        wellevia.Data.LicenseData LicenseData { get; }
    }
}

/*
 * Checks a license string by parsing it into LicenseData and verifying an RSA signature over its
 * user part with a fixed public key. ValidateLicense calls GetLicenseData first. A text that
 * cannot be parsed clears IsLicensed and LicenseData and returns false. A verified license that
 * has not expired sets both properties. Parse and verification errors are logged as warnings, not
 * thrown.
 */
using wellevia.Interfaces;
using wellevia.Logging;
using System;
using System.Security.Cryptography;
using System.Text;

namespace wellevia.Services
{
	class RsaService : IRsaService
	{
		private readonly ILogger _log;
		/// <summary>
		/// The key XML holds only a modulus and an exponent, so the provider built from it can
		/// verify signatures but not create them.
		/// </summary>
		private readonly string _publicKey = "<RSAKeyValue><Modulus>qKEPHsQm90h4C+PPanMO3NdG1ViI8pl77VIgKpXrCFGEqcNsR8BAB7URjgnJ1oaQjJTYdtFNG5YmjqfVxXP+roo+Xsr+wYwMojfOcnAZtky8LRgXJzJwYju7drIAQlk83pZTL79mica78DJk25FcXO12G7tvEUe2y96wpyMbIUcvOrFodqGpYoEjv1nJ1fbpRhM+u76y10cNxdwuzasAW5R4lIM/o4ZxpgMkJkVPZ3NCDbBBSHzDCJZQerXeKTflolCxm5QqvOOJJKzdKUgZTGUlUQT2/OKuEz+T1LfyiPUljkQwmclZgQN29Q8hGgj7HoQVQDNPh0FMVUDfa2+FyQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		public RsaService(ILogger log)
		{
			_log = log;
		}
		public bool ValidateLicense(string licenseText)
		{
			var licenseData = GetLicenseData(licenseText);
			if (licenseData == null)
			{
				IsLicensed = false;
				LicenseData = null;
				return false;
			}
			try
			{
				using (var rsaCryptoServiceProvider = new RSACryptoServiceProvider())
				{
					try
					{
						rsaCryptoServiceProvider.FromXmlString(_publicKey);
						// The signature covers the UTF-8 bytes of the first base64 field as text,
						// not the bytes that field decodes to. SHA-512 is selected through its
						// OID.
						var result = rsaCryptoServiceProvider.VerifyData(licenseData.UserData, CryptoConfig.MapNameToOID("SHA512"), licenseData.SignatureData);
						if (result)
						{
							// CompareTo returning zero or less means now is not past EndDate. A
							// date parsed without a time is midnight, so such a license stops
							// being accepted as that day begins.
							if (DateTime.Now.CompareTo(licenseData.EndDate) <= 0)
							{
								IsLicensed = true;
								LicenseData = licenseData;
							}
							else
							{
								_log.Warn("License expired on " + licenseData.EndDate.ToShortDateString());
							}

						}
						else
						{
							_log.Warn("License signature not verified!");
						}
					}
					finally
					{
						// Runs whether verification succeeded or threw, so the imported key is not
						// kept in a key container when the provider is disposed.
						rsaCryptoServiceProvider.PersistKeyInCsp = false;
					}
				}
			}
			catch (Exception ex)
			{
				_log.Warn("License is invalid!", ex);
			}
			return IsLicensed;
		}
		public bool IsLicensed { get; private set; }
		public Data.LicenseData LicenseData { get; private set; }
		public Data.LicenseData GetLicenseData(string licenseText)
		{
			try
			{
				// Texts shorter than 512 characters are rejected before any decoding.
				if (string.IsNullOrWhiteSpace(licenseText) || licenseText.Length < 512)
				{
					return null;
				}
				// The outer base64 decodes to "payload|signature". The payload is itself base64 of
				// "Id|Email|EndDate|UserName". A missing field or bad base64 throws, and the catch
				// below turns that into null.
				string[] textArray1 = Encoding.UTF8.GetString(Convert.FromBase64String(licenseText)).Split(new char[1] { '|' });
				byte[] bytes = Convert.FromBase64String(textArray1[0]);
				string[] textArray2 = Encoding.UTF8.GetString(bytes).Split(new char[1] { '|' });
				return new Data.LicenseData()
				{
					Id = textArray2[0],
					Email = textArray2[1],
					EndDate = DateTime.Parse(textArray2[2]),
					UserName = textArray2[3],
					UserData = Encoding.UTF8.GetBytes(textArray1[0]),
					SignatureData = Convert.FromBase64String(textArray1[1])
				};
			}
			catch (Exception ex)
			{
				_log.Warn("License is invalid!", ex);
				return null;
			}
		}
	}
}

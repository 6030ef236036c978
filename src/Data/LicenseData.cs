/*
 * Holds license fields as plain data: identity strings, an end date, and user and signature byte
 * arrays, with no checks of its own.
 */
using System;

namespace wellevia.Data
{
    internal class LicenseData
    {
        internal string Id { get; set; }
        internal string Email { get; set; }
        internal DateTime EndDate { get; set; }
        internal string UserName { get; set; }
        internal byte[] UserData { get; set; }
        internal byte[] SignatureData { get; set; }
    }
}

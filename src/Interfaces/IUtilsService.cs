/*
 * Contract for app-wide helpers: the running program's folder and file, its product code, name and
 * version, a shared HttpClient, and restarting or executing a url.
 */
using System.Net.Http;

namespace wellevia.Interfaces
{
    internal interface IUtilsService
    {
        string CurrentFolder { get; }
        string CurrentFile { get; }

        string CurrentProductCode { get; }
        string CurrentProductName { get; }
        string CurrentVersion { get; }

        HttpClient HttpClient { get; }

        void Restart(int timeout, string parameter);

        void Execute(string url);
    }
}

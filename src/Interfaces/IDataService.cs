/*
 * Exposes the loaded AppData and the path of its configuration file.
 */
namespace wellevia.Interfaces
{
    public interface IDataService
    {
        wellevia.Data.AppData Data { get; }
        string ConfigFilePath { get; }
    }
}

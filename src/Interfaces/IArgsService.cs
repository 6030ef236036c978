/*
 * Contract for reading argument values, either one by name or all as a single string.
 */
namespace wellevia.Interfaces
{
    internal interface IArgsService
    {
        string GetArgValue(string argName);
        string GetArgValues();
    }
}

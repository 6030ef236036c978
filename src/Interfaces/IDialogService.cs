/*
 * Contract for file dialogs that return a chosen path for opening or saving, given a filter, title
 * and starting folder.
 */
namespace wellevia.Interfaces
{
    internal interface IDialogService
    {
        string BrowseForFile(string filter, string title, string directory);

        string SaveFileLocation(string filter, string title, string directory, string fileName);
    }
}

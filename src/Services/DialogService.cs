/*
 * Wraps the standard Win32 open and save file dialogs behind IDialogService, so view models get
 * back a path string instead of handling the dialogs themselves.
 */
using wellevia.Interfaces;
using Microsoft.Win32;

namespace wellevia.Services
{
	/// <summary>
	/// Shows the system dialogs for opening and saving a file.
	/// </summary>
	internal class DialogService : IDialogService
	{
		public string BrowseForFile(string filter, string title, string directory)
		{
			var dialog = new OpenFileDialog { Filter = filter, Title = title, InitialDirectory = directory };
			// ShowDialog returns a nullable bool; only true gives a path, and cancelling gives
			// null, which the callers check.
			return dialog.ShowDialog() == true ? dialog.FileName : null;
		}

		public string SaveFileLocation(string filter, string title, string directory, string fileName)
		{
			var dialog = new SaveFileDialog { Filter = filter, Title = title, InitialDirectory = directory, FileName = fileName };
			return dialog.ShowDialog() == true ? dialog.FileName : null;
		}
	}
}

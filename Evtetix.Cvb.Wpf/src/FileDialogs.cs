using System;
using Microsoft.Win32;

namespace Evtetix.Cvb.Wpf
{
	/// <summary>
	/// File dialogs that hand the chosen file to a loader.
	/// </summary>
	public static class FileDialogs
	{
		/// <summary>
		/// Shows an open-file dialog with the given filter (e.g. "Video Interface Drivers (*.vin)|*.vin")
		/// and returns what <paramref name="loader"/> makes of the chosen file, or the default of
		/// <typeparamref name="T"/> (null for objects) when the dialog is cancelled.
		/// </summary>
		public static T LoadByDialog<T>(Func<string, T> loader, string filter)
		{
			var dialog = new OpenFileDialog { Filter = filter };
			return dialog.ShowDialog() == true ? loader(dialog.FileName) : default(T);
		}
	}
}

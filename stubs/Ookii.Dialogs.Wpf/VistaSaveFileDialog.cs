// Stand-in for Ookii.Dialogs.Wpf: the file-save dialog, shown through WPF's own Microsoft.Win32.SaveFileDialog.
using System.Windows;

namespace Ookii.Dialogs.Wpf;

/// <summary>
/// Lets the user pick the file to save to.
/// </summary>
public class VistaSaveFileDialog
{
	/// <summary>Caption of the dialog; the default caption when null.</summary>
	public string Title { get; set; }

	/// <summary>The chosen file, or the preset name before the dialog is shown.</summary>
	public string FileName { get; set; }

	/// <summary>Folder the dialog opens in (empty: the system's choice).</summary>
	public string InitialDirectory { get; set; }

	/// <summary>Extension added to a typed file name that has none.</summary>
	public string DefaultExt { get; set; }

	/// <summary>Filter string, e.g. "Text files (*.txt)|*.txt".</summary>
	public string Filter { get; set; }

	/// <summary>Shows the dialog modal to the active window.</summary>
	public bool? ShowDialog() => ShowDialog(null);

	/// <summary>Shows the dialog modal to <paramref name="owner"/> (none when null); true when the user chose a file.</summary>
	public bool? ShowDialog(Window owner)
	{
		var dialog = new Microsoft.Win32.SaveFileDialog
		{
			Title = Title,
			FileName = FileName ?? string.Empty,
			InitialDirectory = InitialDirectory ?? string.Empty,
			DefaultExt = DefaultExt ?? string.Empty,
			Filter = Filter ?? string.Empty
		};
		bool? result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
		if (result == true)
			FileName = dialog.FileName;
		return result;
	}
}

// Stand-in for Ookii.Dialogs.Wpf: the file-open dialog, shown through WPF's own Microsoft.Win32.OpenFileDialog.
using System.Windows;

namespace Ookii.Dialogs.Wpf;

/// <summary>
/// Lets the user pick one or more files to open.
/// </summary>
public class VistaOpenFileDialog
{
	/// <summary>Filter string, e.g. "License Files (*.lic)|*.lic".</summary>
	public string Filter { get; set; }

	/// <summary>Whether several files may be selected.</summary>
	public bool Multiselect { get; set; }

	/// <summary>Folder the dialog starts in.</summary>
	public string InitialDirectory { get; set; }

	/// <summary>The first selected file, or the preset name before the dialog is shown.</summary>
	public string FileName { get; set; }

	/// <summary>All selected files.</summary>
	public string[] FileNames { get; private set; } = new string[0];

	/// <summary>Caption of the dialog; the default caption when null.</summary>
	public string Title { get; set; }

	/// <summary>One-based index of the filter selected when the dialog opens; after OK, the one the user picked.</summary>
	public int FilterIndex { get; set; } = 1;

	/// <summary>Whether the current directory is set back after the dialog closes.</summary>
	public bool RestoreDirectory { get; set; }

	/// <summary>Extension added to a typed file name that has none.</summary>
	public string DefaultExt { get; set; }

	/// <summary>Shows the dialog modal to the active window.</summary>
	public bool? ShowDialog() => ShowDialog(null);

	/// <summary>
	/// Shows the dialog modal to <paramref name="owner"/> (none when null); true when the user chose files,
	/// false or null when cancelled.
	/// </summary>
	public bool? ShowDialog(Window owner)
	{
		var dialog = new Microsoft.Win32.OpenFileDialog
		{
			Filter = Filter ?? string.Empty,
			Multiselect = Multiselect,
			InitialDirectory = InitialDirectory ?? string.Empty,
			FileName = FileName ?? string.Empty,
			Title = Title,
			FilterIndex = FilterIndex,
			RestoreDirectory = RestoreDirectory,
			DefaultExt = DefaultExt ?? string.Empty
		};
		bool? result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
		if (result == true)
		{
			FileName = dialog.FileName;
			FileNames = dialog.FileNames;
			FilterIndex = dialog.FilterIndex;
		}
		return result;
	}
}

// Stand-in for Ookii.Dialogs.Wpf: the folder-browse dialog, shown through WPF's own Microsoft.Win32.OpenFolderDialog.
using System.Windows;

namespace Ookii.Dialogs.Wpf;

/// <summary>
/// Lets the user pick one or more folders.
/// </summary>
public class VistaFolderBrowserDialog
{
	/// <summary>Text shown to the user; it is the dialog's title.</summary>
	public string Description { get; set; }

	/// <summary>Whether the description is the dialog's title (the folder dialog always shows it there).</summary>
	public bool UseDescriptionForTitle { get; set; }

	/// <summary>Whether the user may make a new folder (the folder dialog always lets them).</summary>
	public bool ShowNewFolderButton { get; set; } = true;

	/// <summary>Whether several folders may be selected.</summary>
	public bool Multiselect { get; set; }

	/// <summary>The first selected folder, or the folder to start in before the dialog is shown.</summary>
	public string SelectedPath { get; set; }

	/// <summary>All selected folders.</summary>
	public string[] SelectedPaths { get; private set; } = new string[0];

	/// <summary>Shows the dialog without an owner.</summary>
	public bool? ShowDialog()
	{
		return ShowDialog(null);
	}

	/// <summary>
	/// Shows the dialog modal to <paramref name="owner"/> (none when null); true when the user chose a folder,
	/// false or null when cancelled.
	/// </summary>
	public bool? ShowDialog(Window owner)
	{
		var dialog = new Microsoft.Win32.OpenFolderDialog
		{
			Title = Description ?? string.Empty,
			Multiselect = Multiselect,
			InitialDirectory = SelectedPath ?? string.Empty
		};
		bool? result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
		if (result == true)
		{
			SelectedPath = dialog.FolderName;
			SelectedPaths = dialog.FolderNames;
		}
		return result;
	}
}

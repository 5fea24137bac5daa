using System;

namespace TelnoRen.ViewModel.Interfaces.Settings;

/// <summary>
/// Arguments provided to <see cref="ImportExistingFilesVM.ConfirmImport"/> when the user
/// picks a folder and we have counted the files. The handler (UI prompt) populates
/// <see cref="Confirmed"/> before returning so the VM can read the decision back without
/// async gymnastics.
/// </summary>
public sealed class ConfirmImportExistingEventArgs : EventArgs
{
    /// <summary>The folder the user picked.</summary>
    public string? FolderPath { get; set; }

    /// <summary>Count of candidate files found in <see cref="FolderPath"/>.</summary>
    public int FileCount { get; set; }

    /// <summary>
    /// Set by the handler on return. <c>true</c> means the user accepted and the import
    /// should proceed; <c>false</c> means they cancelled and the VM stops silently.
    /// </summary>
    public bool Confirmed { get; set; }
}

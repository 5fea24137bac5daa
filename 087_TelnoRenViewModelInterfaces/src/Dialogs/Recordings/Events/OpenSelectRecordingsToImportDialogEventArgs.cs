/*
 * Holds a dialog title, a multiple-selection flag (false by default) and a callback that receives
 * the chosen strings.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces.Dialogs.Recordings.Events;

public sealed class OpenSelectRecordingsToImportDialogEventArgs : EventArgs
{
    public string Title { get; set; } = null!;

    public bool AllowMultiple { get; set; } = false;

    public Action<string[]> AfterSelectFiles;
}

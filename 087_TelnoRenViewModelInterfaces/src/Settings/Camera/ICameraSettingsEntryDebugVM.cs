/*
 * Offers a save-raw-frame command and an event that asks a subscriber to select a folder.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryDebugVM : IDisposable
{
    ICommand SaveRawFrameCommand { get; }
    event EventHandler<SelectFolderEventArgs>? SelectFolderRequested;
}

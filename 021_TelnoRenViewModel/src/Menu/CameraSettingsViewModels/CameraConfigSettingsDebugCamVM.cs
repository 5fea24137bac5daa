/*
 * Reactive view model that serves as the debug camera config settings entry and keeps no state of
 * its own.
 */
using System;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraConfigSettingsDebugCamVM : ReactiveObject, ICameraSettingsEntryDebugCamConfigVM, IDisposable
    {
        public void Save()
        {
        }

        public void Dispose()
        {
        }
    }
}

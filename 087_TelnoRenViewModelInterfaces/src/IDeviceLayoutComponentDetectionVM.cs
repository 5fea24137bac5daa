/*
 * Contract for a disposable view model that runs component detection through a command and reports
 * progress through two read-only flags: detecting, and detected.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDeviceLayoutComponentDetectionVM : IDisposable
    {
        ICommand DetectComponentsCommand { get; }
        bool IsComponentsDetected { get; }
        bool IsDetectingComponents { get; }
    }
}

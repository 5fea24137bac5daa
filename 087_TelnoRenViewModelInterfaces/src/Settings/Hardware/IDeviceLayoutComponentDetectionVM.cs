/*
 * Pairs a component detection command with get-only flags for whether detection is running and
 * whether components were found, and supports disposal.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware
{
    public interface IDeviceLayoutComponentDetectionVM : IDisposable
    {
        ICommand DetectComponentsCommand { get; }

        bool IsComponentsDetected { get; }

        bool IsDetectingComponents { get; }
    }
}

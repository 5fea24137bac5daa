/*
 * Declares device orientation controls: settable flip and mirror states, each paired with a Can
 * flag, a rotate command, rotation text, and an int for the supported rotation degrees.
 */
using ReactiveUI;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IHardwareDeviceTransformationVM
        : IReactiveObject
        , IDisposable
    {
        bool CanFlip { get; }

        bool CanMirror { get; }

        bool IsFlipped { get; set; }

        bool IsMirrored { get; set; }

        ICommand RotateCommand { get; }

        string RotationText { get; }

        int SupportedRotationDegrees { get; }
    }
}

/*
 * Base device transformation model made of plain settable properties left at their defaults, with
 * a Dispose that releases nothing. The force plate and pressure pad variants derive from it and
 * each add a device identifier.
 */
using System.Windows.Input;
using ReactiveUI;

using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design.Hardware;

public class HardwareDeviceTransformationDesignVM : ReactiveObject, IHardwareDeviceTransformationVM
{
    public bool IsFlipped { get; set; }

    public bool CanFlip { get; set; }

    public bool IsMirrored { get; set; }

    public bool IsRotated180Degrees { get; set; }

    public bool CanMirror { get; set; }

    public ICommand RotateCommand { get; set; }

    public string RotationText { get; set; }

    public int SupportedRotationDegrees { get; set; }

    public void Dispose()
    {
    }
}

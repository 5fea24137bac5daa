/*
 * Adds a settable pressure pad identifier, written with its fully qualified type name, to the
 * shared transformation model and leaves it at its default.
 */
using MelraLin.Collect.Core;
using MelraLin.Video.Common;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Hardware;
using System.Reactive.Disposables;

namespace TelnoRen.ViewModel.Design.Hardware;

public class HardwareDeviceTransformationPressurePadDesignVM : HardwareDeviceTransformationDesignVM, IHardwareDeviceTransformationPressurePadVM
{
    public MelraLin.Collect.Core.PressurePad.PressurePadIdentifier DeviceId { get; set; }
}

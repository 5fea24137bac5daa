/*
 * Adds a PressurePadIdentifier DeviceId to the transformation contract, tying each transformation
 * view model to one pressure pad.
 */
using MelraLin.Collect.Core.PressurePad;
using ReactiveUI;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IHardwareDeviceTransformationPressurePadVM
        : IHardwareDeviceTransformationVM
        , IReactiveObject
        , IDisposable
    {
        PressurePadIdentifier DeviceId { get; }
    }
}

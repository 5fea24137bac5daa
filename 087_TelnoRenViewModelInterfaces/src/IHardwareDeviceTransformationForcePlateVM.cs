/*
 * Adds a ForcePlateIdentifier DeviceId to the transformation contract, tying each transformation
 * view model to one force plate.
 */
using MelraLin.Collect.Core.ForcePlate;
using ReactiveUI;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IHardwareDeviceTransformationForcePlateVM
        : IHardwareDeviceTransformationVM
        , IReactiveObject
        , IDisposable
    {
        ForcePlateIdentifier DeviceId { get; }
    }
}

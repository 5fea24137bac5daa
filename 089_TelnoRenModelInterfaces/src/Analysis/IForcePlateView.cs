/*
 * A single force plate view that adds its layout device id, plate identifier and plate settings.
 */
using System;
using MelraLin.Collect.Core.ForcePlate;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IForcePlateView: IForcePlateViewBase
{
    Guid LayoutDeviceId { get; }

    ForcePlateIdentifier DeviceId { get; }

    ForcePlateSettings DeviceLayoutSetting { get; }
}

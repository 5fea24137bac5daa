/*
 * Describes a pressure pad hardware version by its identity (version number and measurement device
 * type), its physical geometry (total area and sensitive-area margins) and its internal row and
 * column counts.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.PressurePad.Versions;

public interface IPressurePadVersion
{
    int Version { get; }
    PressurePadDeviceType MeasurementDeviceType { get; }
    Length2d TotalArea { get; }
    SIMargins SensitiveAreaMargins { get; }
    int InternalRows { get; }
    int InternalColumns { get; }
}

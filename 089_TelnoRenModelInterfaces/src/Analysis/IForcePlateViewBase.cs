/*
 * Common data of a force plate view: the force samples, layout name, total area, handedness and
 * body measurement type.
 */
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Utilities.Geometry;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IForcePlateViewBase
{
    IReadOnlyList<ForceSample> Data { get; }

    string LayoutName { get; }

    RectWithUnits TotalAreaRect { get; }

    bool IsLeftHanded { get; }

    BodyMeasurementTypeEnum BodyMeasurementType { get; }
}

/*
 * Publishes frontal-plane torque samples over time, which may be absent, with a layout name and an
 * unavailability reason.
 */
using System;
using System.Collections.Generic;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IFrontalPlaneTorqueView
{
    IObservable<Optional<IReadOnlyList<TimeSample<FrontalPlaneTorqueResult>>>> Samples { get; }

    string LayoutName { get; }

    FptUnavailableReason UnavailableReason { get; }
}

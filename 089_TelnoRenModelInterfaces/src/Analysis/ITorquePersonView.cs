/*
 * Publishes torque samples over time, which may be absent, with the name of their layout.
 */
using System;
using System.Collections.Generic;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface ITorquePersonView
{
    IObservable<Optional<IReadOnlyList<TimeSample<Torque>>>> Samples { get; }

    string LayoutName { get; }
}

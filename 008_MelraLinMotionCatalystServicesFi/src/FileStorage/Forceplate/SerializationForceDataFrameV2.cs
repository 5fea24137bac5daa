/*
 * Immutable force-plate sample: three force components, three moment components and the time they
 * were taken, set once by the constructor and never changed afterwards.
 */
using System;
using UnitsNet;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.Forceplate;

public sealed class SerializationForceDataFrameV2
{
    public readonly Force Fx;
    public readonly Force Fy;
    public readonly Force Fz;
    public readonly Torque Mx;
    public readonly Torque My;
    public readonly Torque Mz;
    public readonly TimeSpan Time;

    public SerializationForceDataFrameV2(
        Force fx,
        Force fy,
        Force fz,
        Torque mx,
        Torque my,
        Torque mz,
        TimeSpan time)
    {
        Fx = fx;
        Fy = fy;
        Fz = fz;
        Mx = mx;
        My = my;
        Mz = mz;
        Time = time;
    }
}

/*
 * Immutable record of one force-plate reading with three forces, three torques and a time.
 * WithTime builds a new sample with the same six values and another time. Zero is one shared
 * instance made by the parameterless constructor, so every field keeps its default.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;

public sealed record ForceSample : ITimeSample<ForceSample>
{
    public readonly Force Fx;
    public readonly Force Fy;
    public readonly Force Fz;
    public readonly Torque Mx;
    public readonly Torque My;
    public readonly Torque Mz;

    // Static singleton for zero sample - eliminates allocations
    public static ForceSample Zero { get; } = new ForceSample();

    public ForceSample(Force fx, Force fy, Force fz, Torque mx, Torque my, Torque mz, TimeSpan time) : this()
    {
        Fx = fx;
        Fy = fy;
        Fz = fz;
        Mx = mx;
        My = my;
        Mz = mz;
        Time = time;
    }

    public ForceSample() {
    }

    public TimeSpan Time { get; }
    
    public ForceSample WithTime(TimeSpan newTime) => 
        new(Fx, Fy, Fz, Mx, My, Mz, newTime);
}

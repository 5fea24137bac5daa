/*
 * Derives 2D kinematics for one sample from its own position and the positions of the samples just
 * before and after it. The constructor checks the three times and takes a forward-difference speed
 * vector. Only when all three positions exist does it also compute a smoothed speed vector, its
 * magnitude, an acceleration vector and that vector's magnitude. Results live in readonly fields
 * behind getter-only properties, and anything that could not be computed stays null.
 */
using System;

using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Types;

using UnitsNet;
using TelnoRen.Model.Interfaces.Types;

namespace TelnoRen.Model.Interfaces.Analysis;

using static Math;
using Vector2 = MelraLin.Utils.Types.Vector2;

public sealed record AnalyzeInfo2D {
    private readonly Speed? _speedAbsolute;
    private readonly Acceleration? _acceleration;
    private readonly Xy<Acceleration>? _accelerationVector;
    private readonly Length2d? _position;
    private readonly Xy<Speed>? _speedVector;
    private readonly Vector2? _speedVectorSmoothed;
    private readonly TimeSpan _time;

    public AnalyzeInfo2D(Length2d? position,
                         Length2d? prevPosition,
                         Length2d? nextPosition,
                         TimeSpan currentTime,
                         TimeSpan prevTime,
                         TimeSpan nextTime) {
        // Times must be strictly increasing, so neither interval below can be zero; equal
        // neighbouring timestamps throw.
        if (currentTime <= prevTime ||
            currentTime >= nextTime) {
            throw new AnalysisException("prevTime, time and nextTime must be inequal and non-decreasing in order to calculate speed and acceleration.");
        }

        Time = currentTime;
        Position = position;

        var dtStd = nextTime - currentTime;

        // The lifted subtraction gives null if either position is null, so SpeedVector needs only
        // the current and next positions.
        var dPos = nextPosition - position;
        if (dPos.HasValue) {
            var seX = dPos.Value.X / dtStd;
            var seY = dPos.Value.Y / dtStd;

            _speedVector = new(seX, seY);
        }

        var dtPrev = (currentTime - prevTime);

        // Everything below needs all three positions; otherwise only Time, Position and possibly
        // SpeedVector are set.
        if (!position.HasValue || !prevPosition.HasValue || !nextPosition.HasValue) {
            return;
        }

        var se1X = (position.Value.X - prevPosition.Value.X) / dtPrev;
        var se1Y = (position.Value.Y - prevPosition.Value.Y) / dtPrev;

        var se2X = (nextPosition.Value.X - position.Value.X) / dtStd;
        var se2Y = (nextPosition.Value.Y - position.Value.Y) / dtStd;

        // (se1 + se2) / 2
        var meanSeX = (se1X + se2X) / 2.0;
        var meanSeY = (se1Y + se2Y) / 2.0;

        // Example: positions x = 0, 1 and 3 m at 0, 1 and 2 s give se1 = 1 m/s and se2 = 2 m/s, so
        // the smoothed speed is 1.5 m/s and the acceleration is (2 − 1) / 1 = 1 m/s².
        _speedVectorSmoothed = new Vector2(meanSeX.MetersPerSecond, meanSeY.MetersPerSecond);
        _speedAbsolute = Speed.FromMetersPerSecond(Sqrt(Pow(meanSeX.MetersPerSecond, 2) + Pow(meanSeY.MetersPerSecond, 2)));

        // The change from the backward speed to the forward speed is divided by the forward
        // interval dtStd.
        var acX = (se2X - se1X) / dtStd;
        var acY = (se2Y - se1Y) / dtStd;

        _accelerationVector = new Xy<Acceleration>(acX, acY);
        _acceleration = UnitsNet.Acceleration.FromMetersPerSecondSquared(Sqrt(Pow(acX.MetersPerSecondSquared, 2) + Pow(acY.MetersPerSecondSquared, 2)));
    }

    public Speed? SpeedAbsolute => _speedAbsolute;

    public Acceleration? Acceleration => _acceleration;

    public Xy<Acceleration>? AccelerationVector => _accelerationVector;

    public Length2d? Position {
        get => _position;
        init => _position = value;
    }

    public Xy<Speed>? SpeedVector => _speedVector;

    public Vector2? SpeedVectorSmoothed => _speedVectorSmoothed;

    public TimeSpan Time {
        get => _time;
        init => _time = value;
    }
}

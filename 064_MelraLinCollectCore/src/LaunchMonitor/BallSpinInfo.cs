namespace MelraLin.Collect.Core.LaunchMonitor;

using UnitsNet;
using MelraLin.Utils.Types;

/// <summary>
/// Ball spin data. The axis is described both as a unit vector with a roll angle and as separate
/// side and back spin components.
/// </summary>
public sealed class BallSpinInfo
{
    /// <summary>
    /// Angle of the spin axis away from vertical.
    /// </summary>
    public readonly Angle SpinAxisRollAngle;
    /// <summary>
    /// Rate of rotation around the spin axis.
    /// </summary>
    public readonly RotationalSpeed SpinRate;
    /// <summary>
    /// Unit vector of the ball's spin axis.
    /// </summary>
    public readonly Vector3 BallSpinAxis;
    public readonly RotationalSpeed SideSpin;
    public readonly RotationalSpeed BackSpin;
    public readonly Vector3 ForceVector;

    public BallSpinInfo(Vector3 ballSpinAxis, Angle spinAxisRollAngle, RotationalSpeed spinRate, RotationalSpeed sideSpinRpm, RotationalSpeed backSpin, Vector3 forceVector)
    {
        BallSpinAxis = ballSpinAxis;
        SpinAxisRollAngle = spinAxisRollAngle;
        SpinRate = spinRate;
        SideSpin = sideSpinRpm;
        BackSpin = backSpin;
        ForceVector = forceVector;
    }
}

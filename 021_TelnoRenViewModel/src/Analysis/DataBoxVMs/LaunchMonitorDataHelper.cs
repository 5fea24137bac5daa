/*
 * Turns raw launch monitor readings into checked values for display. GetValidValueOrNull is the
 * shared filter that drops missing, out-of-range or listed sentinel values; GetSmashFactorOrNull
 * applies it to a reported smash factor or to one derived from ball and club speed. The double
 * overload of GetBallSpinInfoOrNull wraps plain numbers as revolutions per minute and degrees and
 * hands them to the UnitsNet overload, which picks between spin rate with axis angles and a
 * backspin and sidespin pair.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.LaunchMonitor;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToAngle;
using UnitsNet.NumberExtensions.NumberToRotationalSpeed;
using Range = TelnoRen.ViewModel.Interfaces.Range;

// ReSharper disable CompareOfFloatsByEqualityOperator
namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

public static class LaunchMonitorDataHelper
{
    public static double? GetSmashFactorOrNull(double? smashFactor, Speed? ballSpeed, Speed? clubSpeed)
    {
        var range = new Range(0.0, 2.0);
        // A null smash factor compares false here, as does zero or a negative one, so those fall
        // through to the speed ratio.
        if (smashFactor > 0)
        {
            return GetValidValueOrNull(smashFactor.Value, range, 0);
        }

        if (ballSpeed > Speed.Zero && clubSpeed > Speed.Zero)
        {
            // Dividing one Speed by another gives a plain ratio: 150 mph ball over 100 mph club is
            // 1.5, which passes the 0 to 2 range, while 220 over 100 gives 2.2 and returns null.
            return GetValidValueOrNull(ballSpeed.Value / clubSpeed.Value, range, 0);
        }

        return null;
    }

    /// <summary>
    /// Get the value if it's in range and not invalid
    /// </summary>
    /// <param name="value">Value to retrieve</param>
    /// <param name="range">A valid range</param>
    /// <param name="invalidValues">Invalid values</param>
    /// <returns>When valid, value, otherwise null</returns>
    public static double? GetValidValueOrNull(double? value, Range range, params double[] invalidValues)
    {
        if (!value.HasValue)
        {
            return null;
        }

        var val = value.Value;
        // Both ends are inclusive, so with Range(0.0, 2.0) the values 0 and 2 pass this check.
        if (val < range.Start || val > range.End)
        {
            return null;
        }

        // ReSharper disable twice CompareOfFloatsByEqualityOperator
        if (invalidValues.Any(invalidValue => value == invalidValue))
        {
            return null;
        }

        return value.Value;
    }

    public static BallSpinInfo? GetBallSpinInfoOrNull(
        RotationalSpeed? spinRate,
        Angle? spinAxisRoll,
        Angle? spinAxisYaw,
        RotationalSpeed? backSpin,
        RotationalSpeed? sideSpin)
    {
        // Taken only when the spin rate is positive and both axis angles are present; yaw is
        // passed before roll to the calculator.
        if (spinRate is { } spinRateValue &&
            spinRateValue > RotationalSpeed.Zero &&
            spinAxisRoll is not null &&
            spinAxisYaw is not null)
        {
            return BallSpinCalculator.GetBallSpinInfo(spinRate.Value, spinAxisYaw.Value, spinAxisRoll.Value);
        }

        // A zero tolerance makes this an exact comparison; a missing backspin counts as zero and
        // yields null, while a missing sidespin is passed on as zero.
        if (!backSpin.GetValueOrDefault().Equals(RotationalSpeed.Zero, RotationalSpeed.Zero))
        {
            return BallSpinCalculator.GetBallSpinInfo(backSpin.GetValueOrDefault(), sideSpin.GetValueOrDefault());
        }

        return null;
    }

    public static BallSpinInfo? GetBallSpinInfoOrNull(
        double? spinRateValue,
        double? spinAxisVerticalValue,
        double? spinAxisHorizontalValue,
        double? backspinMagnitudeValue,
        double? sidespinMagnitudeValue)
    {
        // The vertical axis value is passed on as spinAxisRoll and the horizontal one as
        // spinAxisYaw.
        var spinRate = spinRateValue?.RevolutionsPerMinute();
        var spinAxisVertical = spinAxisVerticalValue?.Degrees();
        var spinAxisHorizontal = spinAxisHorizontalValue?.Degrees();
        var backspinMagnitude = backspinMagnitudeValue?.RevolutionsPerMinute();
        var sidespinMagnitude = sidespinMagnitudeValue?.RevolutionsPerMinute();
        return GetBallSpinInfoOrNull(
            spinRate,
            spinAxisVertical,
            spinAxisHorizontal,
            backspinMagnitude,
            sidespinMagnitude);
    }
}

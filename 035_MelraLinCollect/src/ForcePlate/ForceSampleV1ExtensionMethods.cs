/*
 * Builds seven-channel V1 raw samples from sensor forces and turns V1 corner and edge forces into
 * a ForceSample. Plate geometry comes from the fixed version-2 layout, and the centre of pressure
 * is the load-weighted average of the four Z sensor positions.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.ForcePlate.Extensions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;
using System.Collections.Frozen;
using System.Collections.Immutable;
using UnitsNet;


namespace MelraLin.Collect.ForcePlate;


/// <summary>
/// Extension methods for <see cref="ForceSample"/> and related types.
/// </summary>
public static class ForceSampleV1ExtensionMethods
{
    private static readonly IForcePlateVersion1Or2 fpVersion1 = new ForcePlateVersion01_MelraLin_850By500();
    /// <summary>
    /// Sensor geometry used by ForceV1ToForceSample.
    /// </summary>
    private static readonly IForcePlateVersion1Or2 fpVersion2 = new ForcePlateVersion02_MelraLin_980By500();
    /// <summary>
    /// Raw V1 sample with all seven channels at zero and time zero.
    /// </summary>
    public static RawForceSample Zero = ForceV1ToRawForceSample(
        Force.Zero, Force.Zero, Force.Zero, Force.Zero, Force.Zero, Force.Zero, Force.Zero, TimeSpan.Zero);

    public static RawForceSample ForceV1ToRawForceSample(
        Force frontLeftZ, Force frontRightZ, Force backLeftZ, Force backRightZ, Force frontX, Force backX, Force middleY, TimeSpan time)
    {
        // Order must match V1Indices.AllChannels: four Z corners, front X, back X, middle Y, each
        // stored as newtons in float.
        float[] channelValues = [
            (float)frontLeftZ.Newtons,
            (float)frontRightZ.Newtons,
            (float)backLeftZ.Newtons,
            (float)backRightZ.Newtons,
            (float)frontX.Newtons,
            (float)backX.Newtons,
            (float)middleY.Newtons
            ];
        return new(
            ForcePlateDataChannels.V1Indices.AllChannels,
            ForcePlateDataChannels.V1Indices.AllChannelsLookup,
            channelValues,
            time);
    }

    public static ForceSample ForceV1ToForceSample(
        this Force frontLeftZ, Force frontRightZ, Force backLeftZ, Force backRightZ, Force frontX, Force backX, Force middleY, TimeSpan time)
    {
        // Geometry is always the version-2 layout, whatever plate produced the forces.
        var fpVersion = fpVersion2;
        // Fz sums the four corners, Fx is front minus back X, and Fy is the negated middle Y.
        Force fz = frontLeftZ + frontRightZ + backLeftZ + backRightZ;
        Force fx = frontX - backX;
        Force fy = -middleY;
        // The distance from the front X sensor to the origin times the sum of both X forces; this
        // value is passed sixth to ForceSample, after the two moments derived from the COP.
        Torque mx = -fpVersion.FrontX.DistanceTo(Length2d.Zero) * (frontX + backX);
        var cop = GetCopFromForcePlateDataV1(fpVersion, frontLeftZ, frontRightZ, backLeftZ, backRightZ);
        ForcePlateHelper.CalculateMomentsFromForcesAndCop(fx, fy, fz, cop, out var mx1, out var my);
        return new ForceSample(
            fx,
            fy,
            fz,
            mx1,
            my,
            mx,
            time);
    }

    /// <summary>
    /// Weights each Z sensor position by its load in kgf and divides by the total. Ten kgf on every
    /// corner gives the mean of the four positions, and 30 kgf on only the front-left gives that
    /// sensor's position. A total below 3 kgf returns the origin.
    /// </summary>
    public static Length2d GetCopFromForcePlateDataV1(
        IForcePlateVersion1Or2 fpVersion,
        Force frontLeftZ,
        Force frontRightZ,
        Force backLeftZ,
        Force backRightZ)
    {
        double frontLeftZKgF = frontLeftZ.KilogramsForce;
        double frontRightZKgF = frontRightZ.KilogramsForce;
        double backLeftZKgF = backLeftZ.KilogramsForce;
        double backRightZKgF = backRightZ.KilogramsForce;
        double totalZ = frontLeftZKgF + frontRightZKgF + backLeftZKgF + backRightZKgF;
        if (totalZ < 3)
        {
            return Length2d.Zero;
        }
        return (
            frontLeftZKgF * fpVersion.FrontLeftZ +
            frontRightZKgF * fpVersion.FrontRightZ +
            backLeftZKgF * fpVersion.BackLeftZ +
            backRightZKgF * fpVersion.BackRightZ) / totalZ;
    }
}

/*
 * Converts raw force-plate channels into per-sample forces and a summed weight, and provides views
 * built from force-plate data. ChannelsView reads seven channels into ChannelViewSample rows.
 * SpinKickView turns the two horizontal channels into a moment about the plate centre.
 * CopDistributionSample is the distribution record that CentreOfGravityView produces. Each factory
 * returns an empty view when the data is invalid or empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Common;
using TelnoRen.Common.Exceptions;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Common;

namespace TelnoRen.Model.DataComputation.DataViews
{
    /// <summary>
    /// One force-plate sample with each channel converted to a force; ChannelsView.Create always
    /// sets Reserved to zero.
    /// </summary>
    public class ChannelViewSample
    {
        public SIForce Reserved;
        public SIForce FrontLeftZ;
        public SIForce FrontRightZ;
        public SIForce BackLeftZ;
        public SIForce BackRightZ;
        public SIForce FrontX;
        public SIForce BackX;
        public SIForce MiddleY;
        public SIMass Weight;
        public TimeSpan Time;
    }

    /// <summary>
    /// Weight split of one sample along the heel-toe and left-right axes, with its time.
    /// </summary>
    public class CopDistributionSample
    {
        public SIDistribution HeelToeDistribution;
        public SIDistribution LeftRightDistribution;
        public TimeSpan Time;
    }

    public class ChannelsView : FPDataView
    {
        public readonly ReadOnlyCollection<ChannelViewSample> Samples;

        private ChannelsView(List<ChannelViewSample> samples, SIMass calibratedWeight)
        {
            CalibratedWeight = calibratedWeight;
            Samples = samples.AsReadOnly();
        }

        public override string Name { get { return "Platform channels view"; } }
        /// <summary>
        /// Comes from the force-plate data's person weight, not from the per-sample sums.
        /// </summary>
        public SIMass CalibratedWeight { get; private set; }
        public int Count { get { return Samples.Count; } }

        public static ChannelsView CreateEmpty()
        {
            return new ChannelsView(new List<ChannelViewSample>(), SIMass.FromKilograms(0));
        }

        /// <summary>
        /// The loop length comes from the front-left channel, and every other channel is read at
        /// the same index.
        /// </summary>
        public static ChannelsView Create(IForcePlateData fpData)
        {
            try
            {
                if (!FPDataIsValid(fpData))
                    return CreateEmpty();
                if (FPDataIsEmpty(fpData))
                    return CreateEmpty();

                var samples = new List<ChannelViewSample>();

                try
                {
                    // Channels 3, 2, 5 and 4 are the vertical loads, 6 and 7 the front and back
                    // horizontal loads, and 8 is stored as MiddleY.
                    var backRightZ = fpData.GetData(3);
                    var backLeftZ = fpData.GetData(2);
                    var frontRightZ = fpData.GetData(5);
                    var frontLeftZ = fpData.GetData(4);
                    var frontX = fpData.GetData(6);
                    var backX = fpData.GetData(7);
                    var middleZ = fpData.GetData(8);

                    for (int i = 0; i < frontLeftZ.Count; i++)
                    {
                        var frontLeftZForce = ToSIForce(frontLeftZ[i]);
                        var frontRightZForce = ToSIForce(frontRightZ[i]);
                        var backLeftZForce = ToSIForce(backLeftZ[i]);
                        var backRightZForce = ToSIForce(backRightZ[i]);

                        // Per-sample weight is the sum of the four vertical loads in kilograms,
                        // for example 20 + 20 + 15 + 15 = 70 kg.
                        var calculatedPersonWeight = SIMass.FromKilograms(
                            frontLeftZForce.Kilograms +
                            frontRightZForce.Kilograms +
                            backLeftZForce.Kilograms +
                            backRightZForce.Kilograms);

                        var sample = new ChannelViewSample
                        {
                            FrontLeftZ = frontLeftZForce,
                            FrontRightZ = frontRightZForce,
                            BackLeftZ = backLeftZForce,
                            BackRightZ = backRightZForce,
                            FrontX = ToSIForce(frontX[i]),
                            BackX = ToSIForce(backX[i]),
                            MiddleY = ToSIForce(middleZ[i]),
                            Reserved = SIForce.Zero, 
                            Time = frontLeftZ[i].Time,
                            Weight = calculatedPersonWeight
                        };

                        samples.Add(sample);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while reading the channels returns null rather than an empty view,
                    // so callers of Create must handle both results.
                    Log.Model.Debug("Could not create ChannelsView object! " + ex);
                    return null;
                }

                var personWeight = SIMass.FromKilograms(fpData.PersonWeight);
                return new ChannelsView(samples, personWeight);
            }
            catch (Exception ex)
            {
                Log.Model.Error("Could not create ChannelsView. Returning empty view. " + ex);
                return CreateEmpty();
            }
        }

        /// <summary>
        /// Converts the reading from the unit named by its Unit string into kilograms.
        /// </summary>
        private static SIForce ToSIForce(DataInfo dataInfo)
        {
            return SIForce.FromKilograms(SIUnits.ToKilogram(dataInfo.Value, SIUnits.Parse(dataInfo.Unit)));
        }
        
        public ChannelsView Clone()
        {
            // The sample list is copied into a new list, but its entries are the same sample
            // instances.
            return new ChannelsView(Samples.ToList(), CalibratedWeight);
        }
    }

    public class SpinKickView : FPDataView
    {
        private SpinKickView()
        {
            
        }

        public override string Name { get { return "SpinKick view"; } }
        public DataVector SpinKick { get; private set; }
        public DataVector StancelessSpinKick { get; private set; }

        public static SpinKickView CreateEmpty()
        {
            return new SpinKickView();
        }

        public static SpinKickView Create(MotionPlateVersion mpSpecs, IForcePlateData fpData, IStanceInfo stance,
                                          bool isLinks)
        {
            try 
            { 
                if (!FPDataIsValid(fpData))
                    return CreateEmpty();
                if (FPDataIsEmpty(fpData))
                    return CreateEmpty();

                var horizFrontBuffer = fpData.GetData(6);
                var horizBackBuffer = fpData.GetData(7);

                if (horizFrontBuffer == null)
                    { throw new ArgumentException("horizFrontBuffer was null"); }
                if (horizBackBuffer == null)
                    throw new ArgumentException("horizBackBuffer was null");
                if (horizFrontBuffer.Count != horizBackBuffer.Count)
                    throw new TelnoRenException("Buffersizes for the channels were not equal.");

                var count = horizFrontBuffer.Count;

                var specs = mpSpecs.ForcePlate;

                // isLinks reverses the sign of both horizontal forces before any channel inversion
                // is applied.
                int dirForce = isLinks ? -1 : 1;

                var stanceSpinKick = new DataVector();
                var noStanceSpinKick = new DataVector();

                for (int i = 0; i < count; i++)
                {
                    var t = horizFrontBuffer.Get(i).Time;
                    var forceFront = SIForce.FromNewtons(dirForce * SIUnits.ToUnit(horizFrontBuffer.Get(i).Value, SIUnits.Parse(horizFrontBuffer.Get(i).Unit), SIUnitTypes.Newton));
                    var forceBack = SIForce.FromNewtons(dirForce * SIUnits.ToUnit(horizBackBuffer.Get(i).Value, SIUnits.Parse(horizBackBuffer.Get(i).Unit), SIUnitTypes.Newton));

                    // A channel that ForcePlateHelper reports as inverted is negated once more on
                    // top of the isLinks sign.
                    if (ForcePlateHelper.IsInverted(ForcePlateHelper.Channels.FrontX))
                        forceFront = -forceFront;
                    if (ForcePlateHelper.IsInverted(ForcePlateHelper.Channels.BackX))
                        forceBack = -forceBack;

                    // Moment is half the plate length times the summed horizontal force: a 0.6 m
                    // plate with 10 N front and 5 N back gives 0.3 × 15 = 4.5 N·m.
                    var lengthToMotionPlateCentre = specs.Length.Meters / 2d;
                    var spinKickNoStance = lengthToMotionPlateCentre * (forceFront.Newtons + forceBack.Newtons);

                    // The same DataInfo instance goes into both vectors, so they hold identical
                    // values.
                    var d1 = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.NewtonMeter), spinKickNoStance, t);
                    stanceSpinKick.Add(d1);
                    noStanceSpinKick.Add(d1);
                }

                var retval = new SpinKickView
                                 {
                                     SpinKick = noStanceSpinKick, 
                                     StancelessSpinKick = stanceSpinKick
                                 };
                return retval;
            }
            catch (Exception ex) 
            { 
                Log.Model.Debug("Error creating SpinKickView. " + ex); 
                return CreateEmpty(); 
            }
        }

        /// <summary>
        /// Moment of one horizontal force about a rotation centre: the force is divided by the
        /// cosine of the complement of the sensor's angle and multiplied by the sensor's distance.
        /// For an offset of (1 m, 1 m), theta is 45° and so is its complement, so 10 N / 0.707 ×
        /// 1.414 m = 20 N·m.
        /// </summary>
        private static SITorque CalculateTorqueContributionX(SIForce measuredForceX,
            SIDistance2D sensorPosition, SIDistance2D centreOfRotation)
        {
            var relativeSensorPos = sensorPosition - centreOfRotation;
            var distance = relativeSensorPos.Distance;
            var theta = Math.Atan(relativeSensorPos.Y.Meters / relativeSensorPos.X.Meters);

            // This is the angle between the sensor position and the centre of rotation
            // measured in the plate coordinate system. ie the force will be acting
            // perpendicular to this angle

            var thetaPerp = DegToRad(90) - Math.Abs(theta);
            var tau = (measuredForceX / Math.Cos(thetaPerp)).Newtons * distance.Meters;
            return SITorque.FromNewtonmeters(tau);
        }

        private static double DegToRad(double degrees)
        {
            // For example, 90 degrees gives 0.25 × 2π = π/2.
            return degrees / 360.0 * 2 * Math.PI;  
        }
        
        /// <summary>
        /// Vectors that are null in this view become empty vectors in the clone, so a clone never
        /// has null vectors.
        /// </summary>
        public SpinKickView Clone()
        {
            var retval = new SpinKickView
                             {
                                 SpinKick = new DataVector(),
                                 StancelessSpinKick = new DataVector()
                             };
            if (SpinKick != null)
                retval.SpinKick.AddRange(SpinKick);
            if (StancelessSpinKick != null)
                retval.StancelessSpinKick.AddRange(StancelessSpinKick);
            return retval;
        }
    }
}

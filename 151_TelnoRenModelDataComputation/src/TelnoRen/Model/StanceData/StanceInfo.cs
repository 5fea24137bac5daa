using System;
using TelnoRen.Model.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Model.StanceData
{
    /// <summary>
    /// Derives the width, depth, angle, centre and orientation of a stance from the left and right
    /// footprints of one pressure frame.
    /// </summary>
    public class StanceInfo : IStanceInfo
    {
        public StanceInfo(IPressureSample frame, IFootPrint leftFoot, IFootPrint rightFoot, PressureStats pressureStats)
        {
            // All four inputs are required, so the null branch in GenerateFrom cannot be reached
            // from this constructor.
            if (null == frame)
                throw new ArgumentNullException("frame");
            if (null == leftFoot)
                throw new ArgumentNullException("leftFoot");
            if (null == rightFoot)
                throw new ArgumentNullException("rightFoot");
            if (null == pressureStats)
                throw new ArgumentNullException("pressureStats");

            Frame = frame;
            PressureStats = pressureStats;
            GenerateFrom(leftFoot, rightFoot);
        }

        #region Constructors

        #endregion

        #region Constants

        /// <summary>
        /// Stance depth within which the feet are considered to be in a neutral orientation
        /// </summary>
        public static readonly SIDistance NeutralDepthTolerance = SIDistance.FromCentimeters(5);
        /// <summary>
        /// The degree sign, appended to AngleString.
        /// </summary>
        const string DegreeChar = "\u00B0";

        #endregion

        #region Private properties

        #endregion

        #region IPressureStanceInfo Members

        /// <summary>
        /// Gets the pressure stats.
        /// </summary>
        /// <value>The pressure stats.</value>
        public PressureStats PressureStats { get; private set; }

        /// <summary>
        /// The timing of the frame
        /// </summary>
        public DateTime TimeSpan { get; set; }

        /// <summary>
        /// If this is true, then both left foot and right foot values
        /// are correct, if not, they may be null, please check for null values
        /// before proceeding with accessing them
        /// </summary>
        public bool IsValid
        {
            // True only when both feet and both of their analyses are present. Width, depth, angle
            // and orientation are computed only in that case.
            get
            {
                return (null != LeftFoot && null != RightFoot &&
                        null != LeftFoot.Analysis && null != RightFoot.Analysis);
            }
        }

        /// <summary>
        /// True when at least one foot is present, which is weaker than IsValid.
        /// </summary>
        public bool HasData
        {
            get
            {
                return (null != LeftFoot || null != RightFoot);
            }
        }

        public IFootPrint LeftFoot { get; set; }
        public IFootPrint RightFoot { get; set; }

        /// <summary>
        /// We record analysis based on time for providing feedback on the fly
        /// during live stance graphs analysis
        /// </summary>
        public FootprintIslands AccumulatedFootprintIslands { get; set; }

        /// <summary>
        /// The angle created as part of the stance
        /// </summary>
        public double StanceAngle { get; private set; }

        /// <summary>
        /// Gets the center of the stance
        /// </summary>
        public SIDistance2D Center { get; private set; }

        /// <summary>
        /// Gets the depth.
        /// </summary>
        /// <value>The depth.</value>
        public SIDistance StanceDepth { get; private set; }


        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>The width.</value>
        public SIDistance StanceWidth { get; private set; }

        /// <summary>
        /// Gets or sets the frame.
        /// </summary>
        /// <value>The frame.</value>
        public IPressureSample Frame { get; set; }

        public StanceOrientation Orientation { get; private set; }
        #endregion
        #region Properties

        public string AngleString
        {
            // One decimal place is shown, for example 12.34 gives "12.3" followed by the degree
            // sign.
            get { return StanceAngle.ToString("#0.0") + DegreeChar; }
        }

        public string WidthString
        {
            get { return StanceWidth.Centimeters.ToString("#0.0") + " cm"; }
        }

        public string DepthString
        {
            get { return StanceDepth.Centimeters.ToString("#0.0") + " cm"; }
        }

        /// <summary>
        /// Computes the stance from.
        /// </summary>
        /// <param name="leftFoot">The left foot.</param><param name="rightFoot">The right foot.</param>
        private void GenerateFrom(IFootPrint leftFoot, IFootPrint rightFoot)
        {
            // With a missing foot, width, depth and the centre are zero, and the angle and
            // orientation keep their defaults.
            if (null == leftFoot || null == rightFoot)
            {
                StanceWidth = SIDistance.Zero;
                StanceDepth = SIDistance.Zero;
                Center = SIDistance2D.Zero;
                return;
            }

            LeftFoot = leftFoot;
            RightFoot = rightFoot;

            // When either analysis is null, the feet are stored but all derived values keep their
            // defaults, and IsValid reports false.
            if (null != leftFoot.Analysis && null != rightFoot.Analysis)
            {
                // Width is unsigned, but depth keeps its sign: positive when the left foot centre
                // has the larger Y.
                StanceWidth = SIDistance.FromMeters(Math.Abs(rightFoot.Analysis.Center.X.Meters - leftFoot.Analysis.Center.X.Meters));
                StanceDepth = SIDistance.FromMeters(leftFoot.Analysis.Center.Y.Meters - rightFoot.Analysis.Center.Y.Meters);
                // Atan2 takes the signed depth, so the angle ranges from -90 to 90 degrees. For
                // example, depth 0.1 m and width 0.4 m give about 14.0 degrees. The value is
                // narrowed to float precision.
                StanceAngle = Convert.ToSingle(RadiansToDegrees(Math.Atan2(StanceDepth.Meters, StanceWidth.Meters)));
                Center = (leftFoot.Analysis.Center + rightFoot.Analysis.Center) / 2;

                // Depth within plus or minus 5 cm counts as NEUTRAL. For example, -6 cm gives
                // CLOSED (right foot trailing), +6 cm gives OPEN (left foot trailing), and +5 cm exactly stays NEUTRAL.
                if (StanceDepth < -NeutralDepthTolerance)
                    Orientation = StanceOrientation.CLOSED;
                else
                    Orientation = StanceDepth > NeutralDepthTolerance
                                      ? StanceOrientation.OPEN
                                      : StanceOrientation.NEUTRAL;
            }
        }

        private static double RadiansToDegrees(double radians)
        {
            // A full turn is 2π radians and 360 degrees, so π/4 gives 45.
            return (radians / (Math.PI * 2)) * 360.0;
        }

        /// <summary>
        /// Builds a new instance from the same frame, feet and stats, so every derived value is
        /// recomputed rather than copied.
        /// </summary>
        private object Clone()
        {
            return new StanceInfo(Frame, LeftFoot, RightFoot, PressureStats);
        }

        #endregion
    }
}

/*
 * Turns one batch of force-plate channel samples into time series of forces, centre of pressure,
 * an estimated centre of mass, and moments derived from them. Create checks the input, then walks
 * the samples once. On each pass it converts every reading to newtons and appends per-sample
 * values to the public vectors and to three private force buffers. Only after the loop are those
 * buffers integrated into the centre of mass, and only after that are forces multiplied by the
 * centre-of-mass series to give the moment and Bz vectors, so that order has to stay. Any failure
 * along the way yields an empty view instead of an exception.
 */
using System;
using TelnoRen.Common;
using TelnoRen.Common.Exceptions;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.DataComputation.Hardware;

namespace TelnoRen.Model.DataComputation.DataViews
{
    public class AngularMomentumView : FPDataView
    {
        #region Constants

        const double COMX0 = 0.00; // Initial COM values, assuming subject standing in the middle of MP 
        const double COMY0 = 0.00;
        /// <summary>
        /// COMZ0 is the starting height, so COMZ and every moment built from it begin near 0.92
        /// rather than at zero.
        /// </summary>
        const double COMZ0 = 0.92;
        /// <summary>
        /// Time step in seconds used by every integration below; it equals 1 / MEASURE_RATE, that
        /// is 1 / 100 Hz = 0.01 s.
        /// </summary>
        const double DELTA_T = 0.01;
        /// <summary>
        /// Negative, so adding personWeight * GRAVITY to the summed vertical force subtracts body
        /// weight; see AddForceZSample.
        /// </summary>
        const double GRAVITY = -9.81;
        const double MEASURE_RATE = 100; // Hz

        #endregion

        #region Private fields

        /// <summary>
        /// The three buffers receive the same samples as FX, FY and FZTotal, one per loop index,
        /// and are later integrated and multiplied as whole series.
        /// </summary>
        private readonly DataVectorCS _fxBuffer = new DataVectorCS(); // Used to calculate COM and Mx
        private readonly DataVectorCS _fyBuffer = new DataVectorCS(); // Used to calculate COM and My
        private readonly DataVectorCS _fztBuffer = new DataVectorCS();// Used to calculate Tz

        #endregion

        #region Public fields

        /// <summary>
        /// Readonly, so Create and Clone only add samples to these vectors and never replace the
        /// vectors themselves.
        /// </summary>
        public readonly DataVector FX;
        public readonly DataVector FY;
        public readonly DataVector FZ;
        public readonly DataVector FZTotal;

        public readonly DataVector COMX;
        public readonly DataVector COMY;
        public readonly DataVector COMZ;

        public readonly DataVector COPX;
        public readonly DataVector COPY;

        public readonly DataVector MX;
        public readonly DataVector MY;
        public readonly DataVector MZX;
        public readonly DataVector MZY;

        public readonly DataVector BZX; //For Bz(x) [Angular Momentum Calculation]
        public readonly DataVector BZY; //For Bz(y) [Angular Momentum Calculation]


        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only from CreateEmpty, Create and Clone, each starting with
        /// every vector empty.
        /// </summary>
        private AngularMomentumView()
        {
            FX = new DataVector();
            FY = new DataVector();
            FZ = new DataVector();
            FZTotal = new DataVector();
            MX = new DataVector();
            MY = new DataVector();
            MZX = new DataVector();
            MZY = new DataVector();
            COMX = new DataVector();
            COMY = new DataVector();
            COMZ = new DataVector();
            COPX = new DataVector();
            COPY = new DataVector();
            BZX = new DataVector();
            BZY = new DataVector();
        }

        #endregion

        #region Interface Implementations
        #endregion

        #region Public properties

        public override string Name
        {
            get { return "Angular momentum view"; }
        }

        #endregion

        #region Private methods

        private void ClearBuffers()
        {
            _fxBuffer.Clear();
            _fyBuffer.Clear();
            _fztBuffer.Clear();
        }

        #endregion

        #region Public Static methods

        /// <summary>
        /// Returns a view with every series empty; Create falls back to it for invalid, empty or
        /// failing input.
        /// </summary>
        public static AngularMomentumView CreateEmpty()
        {
            return new AngularMomentumView();
        }

        /// <summary>
        /// Creates the specified mp specs.
        /// </summary>
        /// <param name="mpSpecs">The mp specs.</param>
        /// <param name="fpData">The fp data.</param>
        /// <param name="isLinks">if set to <c>true</c> [is links].</param>
        /// <returns></returns>
        public static AngularMomentumView Create(MotionPlateVersion mpSpecs, IForcePlateData fpData, bool isLinks)
        {
            try
            {

                #region Create a forceplate view based on some transforms of the given data

                // Null or zero-count data, or data in which every channel has no samples, gives an
                // empty view rather than an error.
                if (!FPDataIsValid(fpData)) return CreateEmpty();
                if (FPDataIsEmpty(fpData)) return CreateEmpty();

                // We do have data and it's valid

                var front_left = fpData.GetData((int)ForcePlateHelper.Channels.FrontLeftZ);
                var front_right = fpData.GetData((int)ForcePlateHelper.Channels.FrontRightZ);
                var back_left = fpData.GetData((int)ForcePlateHelper.Channels.BackLeftZ);
                var back_right = fpData.GetData((int)ForcePlateHelper.Channels.BackRightZ);

                var horiz_front_x = fpData.GetData((int)ForcePlateHelper.Channels.FrontX);
                var horiz_back_x = fpData.GetData((int)ForcePlateHelper.Channels.BackX);
                var horiz_middleY = fpData.GetData((int)ForcePlateHelper.Channels.MiddleY);

                

                // A missing vertical or X channel is reported by throwing, and the catch below
                // turns that into an empty view.
                if ((null == front_left) || (null == front_right) || (null == back_left) || (null == back_right) ||
                    (null == horiz_front_x) || (null == horiz_back_x))
                {
                    throw new TelnoRenException("Some of the required buffers were null");
                }

                // The loop indexes every channel with the same i, so all seven must have the
                // front-left count; a mismatch ends in an empty view via the catch.
                if ((front_left.Count != front_right.Count) || (front_left.Count != back_left.Count) ||
                    (front_left.Count != back_right.Count) ||
                    
                    (front_left.Count != horiz_front_x.Count) ||
                    (front_left.Count != horiz_back_x.Count) || (front_left.Count != horiz_middleY.Count))
                {
                    throw new TelnoRenException("Buffersizes for the channels were not equal");
                }

                var fpVersion = mpSpecs.ForcePlate;
                var dataCount = front_left.Count;
                var center = new AngularMomentumView();

                for (var i = 0; i < dataCount; i++)
                {
                    // Timestamps come from the front-left channel only and are stamped on every
                    // sample derived for this index.
                    var measuredTime = front_left.Get(i).Time;

                    // Each reading carries its own unit string, so conversion to newtons happens
                    // per sample, not once per channel.
                    var frontLeftValue = SIUnits.ToUnit(front_left.Get(i).Value, SIUnits.Parse(front_left.Get(i).Unit), SIUnitTypes.Newtons);
                    var frontRightValue = SIUnits.ToUnit(front_right.Get(i).Value, SIUnits.Parse(front_right.Get(i).Unit), SIUnitTypes.Newtons);
                    var backLeftValue = SIUnits.ToUnit(back_left.Get(i).Value, SIUnits.Parse(back_left.Get(i).Unit), SIUnitTypes.Newtons);
                    var backRightValue = SIUnits.ToUnit(back_right.Get(i).Value, SIUnits.Parse(back_right.Get(i).Unit), SIUnitTypes.Newtons);

                    // Horizontal forces are negated for the links case, and each channel is
                    // negated again if ForcePlateHelper reports it inverted. With isLinks true and
                    // an inverted channel, the two flips cancel and the raw sign is kept. Vertical
                    // forces are touched by neither flip.
                    var polarity = isLinks ? -1 : 1;
                    var horizFrontX = SIForce.FromNewtons(polarity * SIUnits.ToUnit(horiz_front_x.Get(i).Value, SIUnits.Parse(horiz_front_x.Get(i).Unit), SIUnitTypes.Newtons));
                    var horizBackX = SIForce.FromNewtons(polarity * SIUnits.ToUnit(horiz_back_x.Get(i).Value, SIUnits.Parse(horiz_back_x.Get(i).Unit), SIUnitTypes.Newtons));
                    var horizMiddleY = SIForce.FromNewtons(polarity * SIUnits.ToUnit(horiz_middleY.Get(i).Value, SIUnits.Parse(horiz_middleY.Get(i).Unit), SIUnitTypes.Newtons));

                    if (ForcePlateHelper.IsInverted(ForcePlateHelper.Channels.FrontX))
                        horizFrontX = -horizFrontX;
                    if (ForcePlateHelper.IsInverted(ForcePlateHelper.Channels.BackX))
                        horizBackX = -horizBackX;
                    if (ForcePlateHelper.IsInverted(ForcePlateHelper.Channels.MiddleY))
                        horizMiddleY = -horizMiddleY;

                var horizFrontXValue = horizFrontX.Newtons;
                var horizBackXValue = horizBackX.Newtons;
                var horizMiddleYValue = horizMiddleY.Newtons;
                
                    
                
                    center.AddCentreOfPressureSample(isLinks, fpVersion, measuredTime, frontLeftValue, frontRightValue, backLeftValue, backRightValue);
                    center.AddForceXSample(measuredTime, horizFrontXValue, horizBackXValue);
                    center.AddForceYSample(measuredTime, horizMiddleYValue);
                    center.AddForceZSample(measuredTime, fpData.PersonWeight, frontLeftValue, frontRightValue, backLeftValue, backRightValue);
            }

                // Needs the complete force buffers, so it runs once after the loop.
                // AddAngularMomentumSamples then reads the COMX, COMY and COMZ vectors it fills,
                // so the two calls cannot swap.
                center.AddCentreOfMassSamples(fpData.PersonWeight);
                center.AddAngularMomentumSamples();
                return center;

                #endregion
        }        
            catch (Exception ex)
            {
                // Every exception, including the two channel checks above, is logged at debug
                // level and swallowed, so callers receive an empty view.
                Services.Logging.Log.Model.Debug("Error creating angular momentum view. " + ex);
                return CreateEmpty();
            }
    }

        private void AddCentreOfPressureSample(bool isLinks, ForcePlateVersion fpVersion, TimeSpan measuredTime,
                                               double frontLeft, double frontRight,
                                               double backLeft, double backRight)
        {
            // The centre of pressure comes from the four vertical corner forces, with handedness
            // and plate version passed through; X and Y are stored as separate series in meters.
            var copDistance = CenterOfPressureUtils.GetCopFromForcePlateData(isLinks, fpVersion, frontLeft, frontRight, backLeft, backRight);
            var xValue = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Meters), copDistance.X.Meters, measuredTime);
            var yValue = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Meters), copDistance.Y.Meters, measuredTime);
            COPX.Add(xValue);
            COPY.Add(yValue);
        }

        private void AddForceXSample(TimeSpan measuredTime, double horizFrontX, double horizBackX)
        {
            // Net X force is the front channel minus the back channel; front 30 N and back 10 N
            // give 20 N.
            var value = horizFrontX - horizBackX;
            var valueInfo = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Newtons), value, measuredTime);
            FX.Add(valueInfo);
            _fxBuffer.Add(valueInfo);
        }

        private void AddForceYSample(TimeSpan measuredTime, double horizMiddleY)
        {
            var valueInfo = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Newtons), horizMiddleY, measuredTime);
            FY.Add(valueInfo);
            _fyBuffer.Add(valueInfo);
        }

        private void AddForceZSample(TimeSpan measuredTime, double personWeight,
                                     double frontLeft, double frontRight, double backLeft, double backRight)
        {
            // The weight is a plain value, not a DataVector
            var value = frontLeft + frontRight + backLeft + backRight;
            var valueInfo = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Newtons), value, measuredTime);
            FZ.Add(valueInfo);
            // personWeight is multiplied by GRAVITY, so it acts as a mass. Four corners of 200 N
            // sum to 800 N in FZ, and with a weight of 80 the net force is 800 + 80 × -9.81 = 15.2
            // N in FZTotal. Only the net value feeds the integration buffer.
            var netForce = value + (personWeight * GRAVITY);
            var netForceInfo = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Newtons), netForce, measuredTime);
            FZTotal.Add(netForceInfo);
            _fztBuffer.Add(netForceInfo);
        }

        private void AddCentreOfMassSamples(double personWeight)
        {
            // Calculate COM from buffer (we can't track anything external, so this is the only option we have)
            var comz = COMZ0 + _fztBuffer.CumSum2 * (DELTA_T * DELTA_T / personWeight);
            // The Z buffer's CumSum2 is scaled by DELTA_T² / personWeight and offset by COMZ0;
            // with a weight of 80 the factor is 0.0001 / 80 = 1.25e-6. Each result is relabelled
            // in meters before it is appended to COMZ.
            for (var i = 0; i < comz.Count; i++)
            {
                var comValue = comz.Get(i);
                comValue.Unit = SIUnits.GetAbbreviation(SIUnitTypes.Meters);
                COMZ.Add(comValue);
            }
            // X and Y get the same scaling, using the horizontal force buffers and their own
            // starting offsets.
            var comx = COMX0 + _fxBuffer.CumSum2 * (DELTA_T * DELTA_T / personWeight);
            for (var i = 0; i < comx.Count; i++)
            {
                var comValue = comx.Get(i);
                comValue.Unit = SIUnits.GetAbbreviation(SIUnitTypes.Meters);
                COMX.Add(comValue);
            }
            var comy = COMY0 + _fyBuffer.CumSum2 * (DELTA_T * DELTA_T / personWeight);
            for (var i = 0; i < comy.Count; i++)
            {
                var comValue = comy.Get(i);
                comValue.Unit = SIUnits.GetAbbreviation(SIUnitTypes.Meters);
                COMY.Add(comValue);
            }
        }

        private void AddAngularMomentumSamples()
        {
            // MX and MY are the horizontal forces times COMZ. MZX and MZY are the net vertical
            // force times the offset from centre of mass to centre of pressure along each axis.
            MX.AddRange(_fxBuffer * COMZ);
            MY.AddRange(_fyBuffer * COMZ);
            MZX.AddRange(_fztBuffer * (COPX - COMX));
            MZY.AddRange(_fztBuffer * (COPY - COMY));
            // MX and MY are scaled by 5.0 into local DataVectorCS buffers so CumSum1 can be
            // applied, and that result times DELTA_T becomes BZX and BZY.
            var bufferz = new DataVectorCS();
            var buffery = new DataVectorCS();
            bufferz.AddRange(MX * 5.0);
            buffery.AddRange(MY * 5.0);
            BZX.AddRange(bufferz.CumSum1 * DELTA_T);
            BZY.AddRange(buffery.CumSum1 * DELTA_T);
        }

        /// <summary>
        /// Copies every public series into a new instance; the private force buffers are not
        /// copied.
        /// </summary>
        public AngularMomentumView Clone()
        {
            var result = new AngularMomentumView();
            result.BZX.AddRange(BZX);
            result.BZY.AddRange(BZY);
            result.COMX.AddRange(COMX);
            result.COMY.AddRange(COMY);
            result.COMZ.AddRange(COMZ);
            result.COPX.AddRange(COPX);
            result.COPY.AddRange(COPY);
            result.FX.AddRange(FX);
            result.FY.AddRange(FY);
            result.FZ.AddRange(FZ);
            result.FZTotal.AddRange(FZTotal);
            result.MX.AddRange(MX);
            result.MY.AddRange(MY);
            result.MZX.AddRange(MZX);
            result.MZY.AddRange(MZY);
            return result;
        }
        #endregion
    }
}

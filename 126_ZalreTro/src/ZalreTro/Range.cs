/*
 * Holds a lower and an upper threshold that the setters and scaleBy keep in order, so Threshold
 * never exceeds UpperThreshold. A change that would break that order is dropped silently instead
 * of throwing. The pair is copied with getCopy and serialized under the keys Threshold and
 * UpperThreshold.
 */
using System;
using System.ComponentModel;

namespace ZalreTro
{
    [ClassId("00D1A818-C469-43bc-B1F7-9022C187703C")]
    [TypeConverter(typeof(RangeTypeConverter))]
    [SerializationVersion(1)]
    public class Range : IMxSerializable
    {
        private double threshold;

        [Description("All pressure data that is lower than threshold is treated as zeros")]
        [DisplayName("Threshold")]
        public double Threshold
        {
            get
            {
                return threshold;
            }
            set
            {
                // A value above the current upper bound is ignored: with (2, 8), setting Threshold
                // to 10 leaves 2, so to move to (10, 20) set UpperThreshold first.
                if (value <= UpperThreshold)
                {
                    threshold = value;
                }
            }
        }

        private double upperThreshold;

        [Description("All pressure data that is greater than threshold are treated as zeros")]
        [DisplayName("Upper threshold")]
        public double UpperThreshold
        {
            get
            {
                return upperThreshold;
            }
            set
            {
                if (value >= Threshold)
                {
                    upperThreshold = value;
                }
            }
        }

        /// <summary>
        /// Stores both values as given, without the ordering check that the setters apply.
        /// </summary>
        public Range(double threshold, double upperThreshold)
        {
            this.threshold = threshold;
            this.upperThreshold = upperThreshold;
        }

        protected Range(MxSerializationInfo info, MxSerializationType type)
        {
            threshold = info.GetDouble("Threshold");
            upperThreshold = info.GetDouble("UpperThreshold");
        }

        public Range getCopy()
        {
            return new Range(Threshold, UpperThreshold);
        }

        public void scaleBy(double scale)
        {
            double newThreshold = Threshold * scale;
            double newUpperThreshold = UpperThreshold * scale;

            // A negative scale reverses the order: (2, 8) times -1 gives (-2, -8), which fails
            // this test and leaves the range unchanged, while a scale of zero gives (0, 0) and is
            // kept.
            if (newThreshold <= newUpperThreshold)
            {
                threshold = newThreshold;
                upperThreshold = newUpperThreshold;
            }
        }

        #region IMxSerializable Members

        public void GetObjectData(MxSerializationInfo info, MxSerializationType type)
        {
            info.AddValue("Threshold", Threshold);
            info.AddValue("UpperThreshold", UpperThreshold);
        }

        #endregion
    }
}

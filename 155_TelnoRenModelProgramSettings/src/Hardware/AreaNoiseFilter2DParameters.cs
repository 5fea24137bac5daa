namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class AreaNoiseFilter2DParameters
    {
        /// <summary>
        /// Positions of each setting in the flat array used by Parameters and the array constructor.
        /// </summary>
        public const int IndexT1 = 0;
        public const int IndexT2 = 1;
        public const int IndexMinAboveThresholdCount = 2;
        public const int IndexAreaSizeMeters = 3;
        /// <summary>
        /// Initializes a new instance of the <see cref="AreaNoiseFilter2DParameters"/> class.
        /// </summary>
        public AreaNoiseFilter2DParameters()
        {
            T1 = 100;
            T2 = 1300;
            MinAboveThresholdCount = 1;
            AreaSizeMeters = 0.05;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AreaNoiseFilter2DParameters"/> class.
        /// </summary>
        /// <param name="values">The values.</param>
        public AreaNoiseFilter2DParameters(double[] values)
        {
            // The array must hold at least four entries, or an IndexOutOfRangeException is thrown;
            // extra entries are ignored, and a null array throws.
            T1 = values[IndexT1];
            T2 = values[IndexT2];
            // The fractional part is truncated toward zero by the cast, so 2.9 becomes 2 and -0.5
            // becomes 0; a round trip through Parameters keeps the value because it is stored as a
            // whole number.
            MinAboveThresholdCount = (int)values[IndexMinAboveThresholdCount];
            AreaSizeMeters = values[IndexAreaSizeMeters];
        }

        /// <summary>
        /// Gets or sets the t1.
        /// </summary>
        /// <value>
        /// The t1.
        /// </value>
        public double T1
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the t2.
        /// </summary>
        /// <value>
        /// The t2.
        /// </value>
        public double T2
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the minimum count.
        /// </summary>
        /// <value>
        /// The minimum count.
        /// </value>
        public int MinAboveThresholdCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the size of the area.
        /// </summary>
        /// <value>
        /// The size of the area.
        /// </value>
        public double AreaSizeMeters
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public double[] Parameters
        {
            get
            {
                // The order must match the Index constants, since the array constructor reads
                // positions 0 to 3 back by those constants; a new array is built on each get.
                return new double[]
                       {
                           T1, T2, MinAboveThresholdCount, AreaSizeMeters
                       };
            }
        }
    }
}

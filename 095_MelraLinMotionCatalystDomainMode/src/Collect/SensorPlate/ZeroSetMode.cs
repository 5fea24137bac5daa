namespace MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate
{
        /// <summary>
        /// Defines the way in which the zero set should be performed.
        /// </summary>
        public enum ZeroSetMode
        {
            /// <summary>
            /// An undefined option.
            /// </summary>
            Undefined = 0,
            /// <summary>
            /// Forces the plate state to be reset.
            /// </summary>
            AssumeNoLoad = 1,
            /// <summary>
            /// Performs a zero set using the last zero data point.
            /// </summary>
            UseStoredZeroLevelToDetermineLoad = 2
        }
}

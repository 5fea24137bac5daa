using System;

namespace ZalreTro
{
    /// <summary>
    /// Invalid value is entered. The value may be out of range, logically inappropriate etc.
    /// </summary>
    #region Class: MeX Invalid Value Exception
    public class MxInvalidValueException : Exception
    {
        public MxInvalidValueException()
            : base("Invalid value is entered. The value may be out of range, logically inappropriate etc.")
        {
        }
        /// <summary>
        /// The message is passed through unchanged, for callers that need a specific reason.
        /// </summary>
        public MxInvalidValueException(string msg)
            : base(msg)
        {
        }
    }
    #endregion
    /// <summary>
    /// An exception ocurred while reading the calibration file.
    /// </summary>
    #region Class: MeX Read Calibration Exception
    public class MxReadCalibrationException : Exception
    {
        public MxReadCalibrationException(string msg, System.Exception e)
            : base(msg, e)
        {
        }
    }
    #endregion
}

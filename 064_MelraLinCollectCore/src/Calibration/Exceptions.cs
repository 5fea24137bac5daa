/*
 * Defines the exceptions thrown when a calibration cannot start or fails, plus a holder for
 * zero-level calibration results. CalibrationFailedException is the base for failures: it prefixes
 * every message with "Calibration failed: " and keeps the calibration results that led to the
 * failure. Its two auto-abort subclasses either fill in a default message or carry the
 * user-consent type needed before a forced calibration. CalibrateZeroLevelResult takes its results
 * as a params array and exposes them read-only.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;

namespace MelraLin.Collect.Core.Calibration
{
    [Serializable]
    public class CalibrationCouldNotStartException : Exception
    {
        public CalibrationCouldNotStartException()
        {
        }

        public CalibrationCouldNotStartException(string message) : base(message)
        {
        }

        public CalibrationCouldNotStartException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected CalibrationCouldNotStartException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// If no message is passed, the default is used, so Message reads "Calibration failed: Load
    /// detected."
    /// </summary>
    public class AutoAbortedLoadDetectedException : CalibrationFailedException
    {
        private const string ErrorMessage = "Load detected.";

        public AutoAbortedLoadDetectedException(ICollection<ICalibrationResult> results, string message = null)
            : base(results, message ?? ErrorMessage)
        {
        }

        public AutoAbortedLoadDetectedException(ICalibrationResult result, string message = null)
            : base(result, message ?? ErrorMessage)
        {
        }
    }

    public class AutoAbortedUnableToDetectLoadException : CalibrationFailedException
    {
        /// <summary>
        /// Consent type the caller must obtain before running a forced calibration; this exception
        /// always carries an empty result list.
        /// </summary>
        public readonly ForcedCalibrationUserConsentType ConsentType;

        public AutoAbortedUnableToDetectLoadException(ForcedCalibrationUserConsentType consentType)
            : base(new List<ICalibrationResult>(), "Automatic calibration aborted, need user consent to perform forced calibration.")
        {
            ConsentType = consentType;
        }
    }

    public class CalibrateZeroLevelResult
    {
        public readonly IReadOnlyCollection<ICalibrationResult> Results;

        public CalibrateZeroLevelResult(params ICalibrationResult[] results)
        {
            // ToList copies the params array, so later writes to a caller's array do not show
            // through Results.
            Results = results.ToList().AsReadOnly();
        }
    }

    public class CalibrationFailedException : Exception
    {
        /// <summary>
        /// The collection constructor stores the given collection by reference, so null is accepted
        /// and later changes to it show here; the single-result constructor wraps its result in a
        /// new one-element list.
        /// </summary>
        public readonly ICollection<ICalibrationResult> Results;

        /// <summary>
        /// Create a Calibration failed exception with a collection of calibration results
        /// </summary>
        public CalibrationFailedException(ICollection<ICalibrationResult> results, string message)
            : base("Calibration failed: " + message)
        {
            Results = results;
        }

        /// <summary>
        /// Create a Calibration failed exception from a single calibration result
        /// </summary>
        public CalibrationFailedException(ICalibrationResult result, string message)
            : base("Calibration failed: " + message)
        {
            Results = new List<ICalibrationResult> { result };
        }
    }
}

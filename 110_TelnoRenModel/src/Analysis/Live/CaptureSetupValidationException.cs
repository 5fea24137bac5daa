/*
 * Carries a live-analysis failure reason along with the message, and records the reason in the
 * exception data for logging. GetShortTitle maps each known reason to a title, and
 * GetFriendlyExplanation returns the message for each one. Any other reason value makes either
 * method throw ArgumentOutOfRangeException.
 */
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Analysis.SensorPlate;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Interfaces.Analysis;
using System;

namespace TelnoRen.Model.Analysis.Live
{
    public sealed class CaptureSetupValidationException : Exception
    {
        public CaptureSetupValidationException(LiveAnalysisFailureEnum reason, string message)
            : base(message)
        {
            Reason = reason;
            // Stores the reason in the exception's data so it travels with the exception wherever
            // it is logged.
            this.AddData(Reason);
        }

        public LiveAnalysisFailureEnum Reason { get; }

        public string GetShortTitle()
        {
            // SensorPlateNotReady takes its title from the capture block explainer; the other two
            // reasons use fixed text.
            return Reason switch
            {
                LiveAnalysisFailureEnum.DeviceLayoutConfigurationProblem => "Device layout configuration error",
                LiveAnalysisFailureEnum.DeviceNotConnected => "Device not connected",
                LiveAnalysisFailureEnum.SensorPlateNotReady => CaptureBlockReasonExplainer.Title,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public string GetFriendlyExplanation()
        {
            // Each known reason currently returns Message unchanged; a newly added enum value
            // throws until it is mapped here.
            return Reason switch
            {
                LiveAnalysisFailureEnum.DeviceLayoutConfigurationProblem => Message,
                LiveAnalysisFailureEnum.DeviceNotConnected => Message,
                LiveAnalysisFailureEnum.SensorPlateNotReady => Message,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}

/*
 * Exception for live-analysis failures. It carries a LiveAnalysisFailureEnum reason, records that
 * reason through AddData in every constructor, and can turn it into an explanation for the user.
 */
using System;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Analysis.Live
{
    public sealed class LiveAnalysisException : Exception
    {
        public LiveAnalysisException(LiveAnalysisFailureEnum reason)
        {
            this.Reason = reason;
            this.AddData(Reason, nameof(Reason));
        }

        public LiveAnalysisException(Exception e, LiveAnalysisFailureEnum reason, string message) : base(message, e)
        {
            this.Reason = reason;
            this.AddData(Reason, nameof(Reason));
        }

        public LiveAnalysisException(LiveAnalysisFailureEnum reason, string message) : base(message)
        {
            this.Reason = reason;
            this.AddData(Reason, nameof(Reason));
        }

        public LiveAnalysisFailureEnum Reason { get; }


        public string GetFriendlyExplanation()
        {
            // Only DeviceLayoutConfigurationProblem has text. Any other reason throws
            // ArgumentOutOfRangeException, so callers must catch it or check Reason before showing
            // the message.
            return this.Reason switch
            {
                LiveAnalysisFailureEnum.DeviceLayoutConfigurationProblem => "Device layout is not defined or incorrect, please go to hardware settings and follow instructions to configure the hardware device layout.",
                _ => throw new ArgumentOutOfRangeException()
            };
        }


    }
}

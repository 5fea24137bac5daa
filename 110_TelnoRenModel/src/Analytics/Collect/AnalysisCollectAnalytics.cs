/*
 * Reports a motion-capture analysis step to Firebase as one "analysis" event. The event carries
 * the angles of the take's capture videos, the stage and the status, with stage and status sent as
 * their description text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Analytics.Dotnet.Sdk;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Analytics.Collect
{
    public sealed class AnalysisCollectAnalytics : IAnalysisCollectAnalytics
    {
        private IFirebaseAnalytics _firebaseAnalytics;

        public AnalysisCollectAnalytics(IFirebaseAnalytics firebaseAnalytics)
        {
            _firebaseAnalytics = firebaseAnalytics;
        }

        public Task CollectMocapAsync(Take take, MotionCaptureStageEnum stage, CollectStatusEnum status)
        {
            return _firebaseAnalytics.CollectSafeAsync("mocap analysis",analytics =>
            {
                // Flattens the angles of every video across all motion captures. A missing link
                // anywhere in the chain gives an empty list, so the event still goes out with an
                // empty angle parameter.
                var mocapAngles = take?.Data?.MotionCaptures?.SelectMany(s => s.HardwareData?.Videos?.Select(v => v.Angle) ?? Array.Empty<string>())?.ToList() ?? new List<string>();

                return analytics.AddEvent("analysis", details =>
                {
                    details
                        .WithParam("analysis_mocap_angle", mocapAngles)
                        .WithParam("analysis_mocap_stage", stage.GetDescription())
                        .WithParam("analysis_mocap_status", status.GetDescription());
                }).CollectAsync();
            });
        }
    }
}

/*
 * Records capture analytics from the active capture model, an activity and a CollectStatusEnum
 * outcome.
 */
using MelraLin.DomainModel.Core;
using TelnoRen.Model.Interfaces.Capture;

namespace TelnoRen.Model.Interfaces.Analytics.Collect;

public interface ICaptureCollectAnalytics : IDisposable
{
    Task CollectAsync(IActiveCaptureModel activeCaptureModel, ActivityEnum activityValue, CollectStatusEnum status);
}

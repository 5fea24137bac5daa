/*
 * Looks up the capture parameters that belong to a given activity.
 */
using MelraLin.DomainModel.Core;

namespace TelnoRen.Model.Interfaces.Capture;

public interface ICurrentCaptureParametersService
{
    ICaptureParameters GetCaptureParametersForActivity(ActivityEnum activity);
}

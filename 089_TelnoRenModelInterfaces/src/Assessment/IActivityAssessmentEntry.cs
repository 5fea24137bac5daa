/*
 * One assessment step, giving its activity, order, movement variation, name and the capture
 * parameters to record it with.
 */
using TelnoRen.Model.Interfaces.Capture;
using MelraLin.DomainModel.Core;

namespace TelnoRen.Model.Interfaces.Assessment;

public interface IActivityAssessmentEntry
{
    ActivityEnum Activity { get; }
    int Order { get; }
    MovementVariationEnum Variation { get; }
    string Name { get; }
    ICaptureParameters CaptureParameters { get; }
}

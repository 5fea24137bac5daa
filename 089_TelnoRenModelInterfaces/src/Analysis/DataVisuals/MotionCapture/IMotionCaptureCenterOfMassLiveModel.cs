/*
 * Gives per-viewport access to the center of mass in two forms: a stream to subscribe to and a
 * one-off current read. Both are nullable Length3, so a missing value can be null.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.Model.Interfaces.Types;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureCenterOfMassLiveModel : IDisposable
{
    IObservable<Length3?> GetCenterOfMassStream(MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort viewPort);
    Length3? GetCurrentCenterOfMass(MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort viewPort);
}

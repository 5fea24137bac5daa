/*
 * Streams the capture parameters that apply at the moment to subscribers.
 */
using MelraLin.DomainModel.Core;

namespace TelnoRen.Model.Interfaces.Capture;

public interface ICurrentCaptureParametersModel
{
    IObservable<ICaptureParameters> CurrentCaptureParameters { get; }
}

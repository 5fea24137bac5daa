/*
 * Publishes a vertical velocity view that may be absent, and is disposable.
 */
using System;
using DynamicData.Kernel;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IVerticalVelocityAnalysis: IDisposable
{
    IObservable<Optional<IVerticalVelocityView>> VerticalVelocityView { get; }
}

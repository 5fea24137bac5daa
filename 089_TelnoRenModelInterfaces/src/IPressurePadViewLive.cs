/*
 * Live pressure pad view that adds three Optional streams to the base pad description: centre of
 * pressure, filtered frames and stance-annotated samples. It is disposable, so whoever holds it
 * must dispose it.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Kernel;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Rx;
using MathNet.Numerics.LinearAlgebra;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Geometry;

namespace TelnoRen.Model.Interfaces;

public interface IPressurePadViewLive : IPressurePadViewBase, IDisposable
{
    IObservable<Optional<ICenterOfPressureView>> CenterOfPressure { get; }
    IObservable<Optional<PressureSample>> FilteredFrame { get; }
    IObservable<Optional<PressureSampleWithStanceInfo>> StanceSample { get; }
}

using System;
using DynamicData.Kernel;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Interfaces
{
    /// <summary>
    /// Represents a live stream of plate data designed to serve a UI view.
    /// No backpressure or weird computations. </summary>
    public interface ILivePressurePadView : IDisposable
    {
        /// <summary>
        /// Disposed when a new frame arrives.
        /// </summary>
        IObservable<Optional<PressureSampleWithStanceInfo>> StanceSample { get; }

        /// <summary>
        /// Disposed when a new frame arrives.
        /// </summary>
        IObservable<Optional<PressureSample>> FilteredFrame { get; }

        /// <summary>
        /// Disposed when a new frame arrives.
        /// </summary>
        IObservable<Optional<ICenterOfPressureView>> CenterOfPressure { get; }
    }
}

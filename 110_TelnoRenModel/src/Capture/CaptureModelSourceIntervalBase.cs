/*
 * Base for capture sources whose buffering device reports the interval of data it holds.
 * UpdateAvailableData reads that interval from the subclass's DataIntervalDevice and then sets
 * HasDataForInterval from it. Both properties raise ReactiveUI change notifications only when
 * their value actually changes.
 */
using System;
using System.Runtime.CompilerServices;
using MelraLin.Collect.Core;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using ReactiveUI;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Capture
{
    public abstract class CaptureModelSourceIntervalBase : CaptureModelSourceBase, ICaptureModelSourceInterval
    {
        private TimeInterval _availableDataInterval = TimeInterval.Zero;
        private bool _hasDataForInterval;

        protected CaptureModelSourceIntervalBase(string name, Interfaces.Capture.ICurrentCaptureParametersModel currentCaptureParametersModel, TelnoRen.Utilities.Time.IPrecisionClockFactory clockFactory) : base(name, currentCaptureParametersModel, clockFactory)
        {
        }

        protected abstract IBufferingDataIntervalDevice DataIntervalDevice { get; }

        public TimeInterval AvailableDataInterval
        {
            get => _availableDataInterval;
            protected set => this.RaiseAndSetIfChanged(ref _availableDataInterval, value);
        }

        /// <summary>
        /// The interface sees a nullable interval, but this class always supplies a value.
        /// </summary>
        TimeInterval? ICaptureModelSourceInterval.AvailableDataInterval => AvailableDataInterval;

        public bool HasDataForInterval
        {
            get => _hasDataForInterval;
            protected set => this.RaiseAndSetIfChanged(ref _hasDataForInterval, value);
        }
        public abstract bool IsConnected { get; }

        public virtual void UpdateAvailableData(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
        {
            // If there is no device, the interval is TimeInterval.Zero.
            AvailableDataInterval = DataIntervalDevice?.GetAvailableDataInterval() ?? TimeInterval.Zero;

            // This is true only when the source is enabled, connected, and the available interval
            // fully spans the trigger interval.
            HasDataForInterval = IsEnabled && IsConnected && AvailableDataInterval.Spans(triggerTimeInterval);
        }
    }
}

using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using MelraLin.Utils.Extensions;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.Exceptions;
using UnitsNet.Units;
using ReactiveUI;

using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

using static MelraLin.Utils.Extensions.ObservableExtensions;

namespace TelnoRen.ViewModel.Settings.Camera
{
    public sealed class SettingsEntryGenICamFloatVM : SettingsEntryDoubleVM, IDisposable
    {
        readonly DisposableGroup _cd;
        bool _isDisposed;

        readonly ObservableAsPropertyHelper<string> _nameProp;
        public override string DisplayName => _nameProp.Value;

        readonly ObservableAsPropertyHelper<string> _descriptionProp;
        public override string Description => _descriptionProp.Value;

        double? _hardwareMax;

        public double? MaxOverride { get; set; }

        public Func<double,double> MaxOverrideFunc { get; set; }

        // Node-declared increment for the current hardware range, captured alongside
        // _hardwareMax. A node that omits its increment, or declares one that is unusable,
        // leaves this unset, so the range falls back to the computed StepFor below.
        double? _nodeIncrement;
        
        // Recomputes effective Max by calling MaxOverrideFunc with the original hardware Max.
        // The re-derived range is then re-applied to this instance (ApplyRange, and any
        // now-out-of-range Value), so the control tracks the new Max rather than keeping the
        // range it was last handed.
        //
        // No-op if the node hasn't updated yet (no hardware Max captured).
        public void RefreshMaxOverride()
        {
            if(_hardwareMax.HasValue && MaxOverrideFunc != null)
            {
                Max = Bound(MaxOverrideFunc(_hardwareMax.Value));

                ApplyRange();

                // Lowering Max clamps the current Value down to it; raising Max leaves Value
                // unchanged.
                if(Max.HasValue && Value > Max.Value)
                    Value = Max.Value;
            }
        }

        public SettingsEntryGenICamFloatVM(IVideoSourceConfiguratorGenICam videoSourceConfigurator, string displayNameOverride, params string[] settingNames)
        {
            _cd = new DisposableGroup(new IDisposable[0]);

            if(settingNames.IsEmpty()) throw new ArgumentException("settingNames");

            var setting =
                videoSourceConfigurator.GetSetting<IGenICamNodeFloat>(settingNames)
                    .Catch<IGenICamNodeFloat, Exception>(e => {
                        // Node lookup failures surface as a null node rather than ending the
                        // stream; only unexpected exception types are logged.
                        if(!(e is GenICamNodeException))
                        {
                            Log.VM.Warn(e,"Failed to read settings node for IGenICamNodeFloat");
                        }
                        // A single null keeps DisplayName and Description flowing and marks the
                        // entry unavailable.
                        return Observable.Return<IGenICamNodeFloat>(null);
                    })
                    .DisposePrevious(true) //Cleanup
                    .Replay(1).RefCount(); //Sharing

            _nameProp = setting
                .Select(v => (displayNameOverride ?? v?.DisplayName))
                .Catch<string,Exception>(e => {
                    Log.VM.Warn(e,"Failed to read display name for IGenICamNodeFloat");
                    return Observable.Empty<string>(string.Empty);
                })
                .ToProperty(this, vm => vm.DisplayName);

            _descriptionProp = setting
                .Select(v => v?.Description)
                .Catch<string,Exception>(e => {
                    Log.VM.Warn(e,"Failed to read description for IGenICamNodeFloat");
                    return Observable.Empty<string>(string.Empty);
                })
                .ToProperty(this, vm => vm.Description);

            // Sync setting changes into this view model
            setting
                .Select(v => v == null
                    ? Observable.Return<IGenICamNode>(v)
                    : Observable.FromEvent<Action<IGenICamNode>, IGenICamNode>(h => v.Updated += h, h => v.Updated -= h).StartWith(v))
                .Switch()
                .Select(v => {
                    // The cast holds because every node emitted here comes from the float setting
                    // stream, or is null.
                    var set = (IGenICamNodeFloat)v;
                    UpdateFromNode(set);
                    return Unit.Default;
                })
                .RetryWithBackoffStrategy(3, n => ExponentialBackoff(n))
                .Catch<Unit, Exception>(e => {
                    Log.VM.Warn(e,"Failed to read from settings node");
                    return Observable.Empty<Unit>();
                })
                .Subscribe()
                .AddTo(_cd);

            // Sync view model to settings
            Observable.FromEvent<Action<double, bool>, Tuple<double, bool>>(
                    conv => (d,b) => conv(Tuple.Create(d, b)),
                    h => ValueChanged += h,
                    h => ValueChanged -= h)
                .WithLatestFrom(setting.Where(v => v != null), (newValue, setting) =>
                {
                    // Edits to a read-only node are dropped silently but still pass through as the
                    // emitted value.
                    if(setting.IsWritable)
                        setting.Value = (float)newValue.Item1;

                    return newValue.Item1;
                })
                .RetryWithBackoffStrategy(3, n => ExponentialBackoff(n))
                .Catch<double, Exception>(e => {
                    Log.VM.Warn(e,"Failed to write to settings node");
                    return Observable.Empty<double>();
                })
                .Subscribe()
                .AddTo(_cd);
        }

        public void Dispose()
        {
            // Guards repeat calls; the flag is set in finally so a throwing inner Dispose is not
            // retried.
            if(_isDisposed) return;

            try
            {
                _nameProp.Dispose();
                _descriptionProp.Dispose();
                _cd.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        // Clamps a hardware/derived bound to something the numeric entry can
        // legally materialize: anything non-finite, or too large for a float, is
        // treated as not-available (null) rather than passed through.
        static double? Bound(double value)
        {
            // The float limit matters because values are written to the node as float.
            if(!double.IsFinite(value) || Math.Abs(value) >= float.MaxValue)
                return null;

            return value;
        }

        // Fallback increment for the current Min/Max range, used only when the node
        // declares no usable increment of its own. A modest step (about 1% of the range,
        // rounded to a power of ten) keeps the boxes editable without degenerate step sizes.
        static double StepFor(double? min, double? max)
        {
            // Without a finite range where Max exceeds Min, there is nothing to scale against, so
            // 1 is returned.
            if(min is double a && max is double b && b > a)
            {
                var raw = (b - a) / 100;
                // Rounds down to a power of ten, e.g. range 0..250 gives raw 2.5 and step 1; the
                // checks below correct floating-point drift in Log10 so that step <= raw < step *
                // 10.
                var step = Math.Pow(10, Math.Floor(Math.Log10(raw)));

                if(step * 10 <= raw) step *= 10;
                else if(step > raw) step /= 10;

                // Guards against a range so small that the step underflows; any such case falls
                // back to a step of 1.
                if(double.IsNormal(step)) return step;
            }

            return 1;
        }

        // Derives Increment and slider visibility -- deliberately not Max/Min, which
        // UpdateFromNode and RefreshMaxOverride already set explicitly before calling here.
        // The node's own increment wins when it declared one; otherwise StepFor supplies
        // the fallback.
        void ApplyRange()
        {
            Increment = _nodeIncrement ?? StepFor(Min, Max);

            ShowSlider = Enabled && Min != null && Max != null;
        }

        void UpdateFromNode(IGenICamNodeFloat setting)
        {
            // A null node stands for a failed or missing lookup, so the entry is shown as neither
            // implemented nor available.
            if (setting == null)
            {
                IsImplemented = false;
                IsAvailable = false;
                Enabled = false;
                return;
            }

            IsImplemented = setting.IsImplemented;
            IsAvailable = true;

            Enabled = setting.IsWritable;
            // An unreadable node leaves Min, Max, Increment and Value as they were; only the
            // slider is hidden.
            if (!setting.IsReadable)
            {
                ShowSlider = false;
                return;
            }

            // Kept unbounded so RefreshMaxOverride can later re-derive Max from the original
            // hardware value rather than from an already overridden one.
            _hardwareMax = setting.Max;
            
            // MaxOverrideFunc takes precedence over MaxOverride; MaxOverride only applies when no
            // function is set, and the hardware Max is used when neither is given.
            var max = MaxOverrideFunc == null ? MaxOverride ?? setting.Max : MaxOverrideFunc(setting.Max);
            Max = Bound(max);

            Min = Bound(setting.Min);

            var increment = setting.Increment;

            // Zero, negative, subnormal, infinite or NaN increments are discarded, so ApplyRange
            // falls back to StepFor instead of producing an unusable step.
            _nodeIncrement = increment is double i && double.IsNormal(i) && i > 0 ? i : null;
            ApplyRange();

            try {
                // The counter is raised around the write so the node's own value pushed into Value
                // is not echoed back as a user edit; the finally keeps it balanced if the setter
                // throws.
                Interlocked.Increment(ref SuppressValueUpdateCounter);
                Value = setting.Value;
            } finally {
                Interlocked.Decrement(ref SuppressValueUpdateCounter);
            }
        }
    }
}

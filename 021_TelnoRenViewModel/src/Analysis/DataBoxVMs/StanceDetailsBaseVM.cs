/*
 * Turns streams of stance samples, centre-of-pressure distribution samples, view rotation and a
 * GUI display-mode setting into read-only properties for a view to bind to. Each property is an
 * ObservableAsPropertyHelper built in the constructor and delivered on the UI dispatcher. The
 * centre-of-pressure stream is first paired with the latest view rotation, so that a 180-degree
 * view mirrors the distributions before the left and right foot values are derived from it. A
 * stream error is logged and ends that stream, and its property keeps its last value. Dispose
 * releases the six helpers once.
 */
using System;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using System.Linq;
using System.Reactive.Linq;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.MotionCatalyst.DomainModel;
using UnitsNet;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
    /// <summary>
    /// Abstract, so derived view models pass the sample streams through the protected constructor
    /// and can extend the virtual Dispose.
    /// </summary>
    public abstract class StanceDetailsBaseVM : ReactiveObject, IStanceDetailsVM
    {
        /// <summary>
        /// Lets a second Dispose call return at once instead of disposing the helpers again.
        /// </summary>
        private bool _isDisposed;

        private readonly ObservableAsPropertyHelper<string> _stanceWidth;

        private readonly ObservableAsPropertyHelper<double> _weightDistributionLeftFootFraction;
        private readonly ObservableAsPropertyHelper<double> _weightDistributionRightFootFraction;

        private readonly ObservableAsPropertyHelper<double?> _weightPercentageLeftFootText;

        private readonly ObservableAsPropertyHelper<double?> _weightPercentageRightFootText;

        private readonly ObservableAsPropertyHelper<string> _stanceWidthTextProp;

        private static readonly Angle Degrees180 = Angle.FromDegrees(180);

        protected StanceDetailsBaseVM(UnitValue.UnitValueVMFactory unitValueVMFactory,
            IObservable<Optional<CopDistributionSample>> copDistributionObs,
            IObservable<Optional<IStanceSample>> stanceWidthSampleObs,
            IObservable<UnitsNet.Angle> viewRotation,
            GuiSettings guiSettings,
            ISchedulers schedulers)
        {
            ArgumentNullException.ThrowIfNull(schedulers);

            // The label is rebuilt each time the display-mode setting changes: the fixed prefix
            // followed by that mode's string value.
            _stanceWidthTextProp =
               guiSettings.GetReactiveProperty(x => x.PressureAndStanceStanceDetailsDisplayMode)
                   .Select(mode => @"Stance Width - " + mode.GetStringValue())
                   .ToProperty(this, vm => vm.StanceWidthText, scheduler: schedulers.UiDispatcher);

            // Passing null for the unit system leaves it (and the decimals) to the factory's format
            // function.
            var stanceWidthFormatFunction = unitValueVMFactory.Length
                .GetStanceWidthStringFormatFunction(unitSystemType: null);

            // An empty Optional maps to null, so the view shows no width instead of the previous
            // sample's width.
            _stanceWidth = stanceWidthSampleObs.Select(v => !v.HasValue ? null : stanceWidthFormatFunction(v.Value.StanceWidth))
                .Catch<string, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when subscribing to CurrentPhaseStance");
                    return Observable.Empty<string>();
                })
                .ToProperty(this, vm => vm.StanceWidth, scheduler: schedulers.UiDispatcher);

            // CombineLatest emits only once both streams have produced a value, then again
            // whenever either changes. At exactly 180 degrees (zero tolerance), each present
            // distribution becomes its complement. For example, left-right 0.3 becomes 0.7 and
            // heel-toe 0.6 becomes 0.4. A null distribution stays null and the sample time is
            // kept.
            var optionalCopSample = Observable.CombineLatest(copDistributionObs, viewRotation, (cop, rot) =>
                rot.Equals(Degrees180, Angle.Zero)
                    ? cop.Convert(v => new CopDistributionSample(
                        //Invert the view for COP measurements
                        leftRightDistribution: v.LeftRightDistribution is null ? null : Ratio.FromDecimalFractions(1 - (v.LeftRightDistribution?.DecimalFractions ?? 0)),
                        heelToeDistribution: v.HeelToeDistribution is null ? null : Ratio.FromDecimalFractions(1 - (v.HeelToeDistribution?.DecimalFractions ?? 0)),
                        v.Time))
                    : cop
                );

            // Both an empty sample (the SelectOr fallback) and a null distribution give 0.
            // DistinctUntilChanged stops repeated values from raising change notifications.
            _weightDistributionLeftFootFraction = optionalCopSample.SelectOr(static v => v.LeftRightDistribution?.DecimalFractions ?? 0, 0)
                .DistinctUntilChanged()
                .Catch<double, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when getting the weight distribution for the left foot");
                    return Observable.Empty<double>();
                })
                .ToProperty(this, vm => vm.WeightDistributionLeftFootFraction, scheduler: schedulers.UiDispatcher);

            // The complement of the left fraction, so a left fraction of 0.3 gives 0.7 here. A
            // null distribution gives 0 rather than 1, so both foot fractions read 0 when there is
            // no data.
            _weightDistributionRightFootFraction = optionalCopSample
                .SelectOr(static v => v.LeftRightDistribution is null ? 0 : 1 - (v.LeftRightDistribution?.DecimalFractions ?? 0),0)                .DistinctUntilChanged()
                .Catch<double, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when getting the weight distribution for the right foot");
                    return Observable.Empty<double>();
                })
                .ToProperty(this, vm => vm.WeightDistributionRightFootFraction, scheduler: schedulers.UiDispatcher);

            // Unlike the fraction properties, these keep null both for an empty sample and for a
            // missing distribution, so the view can tell no data apart from a true 0.
            _weightPercentageLeftFootText = optionalCopSample
                .SelectOr(static v => v.LeftRightDistribution == null ? (double?)null : v.LeftRightDistribution.Value.DecimalFractions, (double?)null)
                .DistinctUntilChanged()
                .Catch<double?, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when getting the weight percentage for the left foot");
                    return Observable.Empty<double?>();
                })
                .ToProperty(this, vm => vm.WeightPercentageLeftFoot, scheduler: schedulers.UiDispatcher);

            // Null when there is no distribution; otherwise 1 minus the left fraction, so 0.25
            // gives 0.75.
            _weightPercentageRightFootText = optionalCopSample
                .SelectOr(v => v.LeftRightDistribution == null || v.LeftRightDistribution is not { } leftDist ? (double?)null : 1 - (leftDist.DecimalFractions), (double?)null)
                .DistinctUntilChanged()
                .Catch<double?, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when getting the weight percentage for the right foot");
                    return Observable.Empty<double?>();
                })
                .ToProperty(this, vm => vm.WeightPercentageRightFoot, scheduler: schedulers.UiDispatcher);
        }

        public string StanceWidth
        {
            get { return _stanceWidth.Value; }
        }

        public double WeightDistributionLeftFootFraction
        {
            get { return _weightDistributionLeftFootFraction.Value; }
        }

        public double WeightDistributionRightFootFraction
        {
            get { return _weightDistributionRightFootFraction.Value; }
        }

        public double? WeightPercentageLeftFoot
        {
            get { return _weightPercentageLeftFootText.Value; }
        }

        public double? WeightPercentageRightFoot
        {
            get { return _weightPercentageRightFootText.Value; }
        }

        public string StanceWidthText => _stanceWidthTextProp.Value;

        /// <summary>
        /// The finally block marks the instance disposed even if one helper's Dispose throws, so
        /// the helpers after it in the list stay undisposed and later calls return without
        /// retrying.
        /// </summary>
        public virtual void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _stanceWidthTextProp?.Dispose();
                _stanceWidth?.Dispose();
                _weightDistributionLeftFootFraction?.Dispose();
                _weightDistributionRightFootFraction?.Dispose();
                _weightPercentageLeftFootText?.Dispose();
                _weightPercentageRightFootText?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}

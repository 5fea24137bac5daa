/*
 * Builds a torque graph entry from the plate's vertical moment Mz, plotted both raw and divided by
 * body weight, and reports force factor, max torque and the timing of the peak relative to impact.
 * The base class is given TryCreateValues and TryGetGraphParams as delegates and calls them. When
 * the force analysis already has results, a second graph over its total torque Z is added using
 * the same value builder. Dispose releases this class's subscriptions before the base class's
 * resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using DynamicData.Kernel;

using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;

using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.ProgramSettings.Gui;

using UnitsNet.Extensions.NumberToTorque;

namespace TelnoRen.Model.Analysis.Entries
{
    public sealed class AnalysisEntryGraphTorqueZ : AnalysisEntryGraphForceBase, IAnalysisEntryGraphTorqueZ
    {
        private const string TitleStatic = "Torque";

        private const string ForceFactorTitle = "Force Factor";
        private const string MaxTorqueTimingTitle = "Max T. Timing";
        private const string MaxTorqueTitle = "Max Torque";

        public const DataBoxType TypeStatic = DataBoxType.AnalysisEntryGraphTorqueZ;

        /// <summary>
        /// Makes Dispose idempotent, so a repeated call returns early instead of disposing _cd and
        /// the base a second time.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Holds the no-weight warning subscription so that it ends when this entry is disposed.
        /// </summary>
        private readonly CompositeDisposable _cd = new CompositeDisposable();

        public AnalysisEntryGraphTorqueZ(IReadOnlyCollection<IForcePlateView> forcePlateViews,
                                         IPersonWeightAnalysis personWeightAnalysisObs,
                                         IObservable<SportEnum> sportObs,
                                         IBookmarksModel bookmarksModel,
                                         ISchedulers schedulers,
                                         ITorbetroForceAnalysis forceAnalysis)
            : base(forcePlateViews, TryCreateValues, TryGetGraphParams, false, sportObs, personWeightAnalysisObs, bookmarksModel, schedulers)
        {
            if (forcePlateViews == null)
                throw new ArgumentNullException("forcePlateViews");
            if (sportObs == null)
                throw new ArgumentNullException("sportObs");
            if (bookmarksModel == null)
                throw new ArgumentNullException("bookmarksModel");
            if (schedulers == null)
                throw new ArgumentNullException("schedulers");

            // The sport value is ignored. Title emits the same text each time sportObs emits, and
            // emits nothing before sportObs first emits.
            Title = sportObs.Select(sport => TitleStatic);

            GenerateNoPersonWeightWarning(personWeightAnalysisObs).AddTo(_cd);

            // Results are checked only once, at construction. If they are absent here, this class
            // never adds the combined-plate graph later.
            if (forceAnalysis.Results.HasValue)
            {
                AddGraph(new AnalysisEntryGraphEntryForceTorbetro(CombinedPlateName,
                                                                forceAnalysis,
                                                                TryCreateValues,
                                                                TryGetGraphParamsTorbetro,
                                                                false,
                                                                sportObs,
                                                                personWeightAnalysisObs,
                                                                bookmarksModel,
                                                                schedulers,
                                                                forcePlateViews, true));
            }
        }

        public override void Dispose()
        {
            if (_isDisposed)
                return;

            // base.Dispose runs in finally, so the base still releases its resources even if
            // disposing _cd throws. The flag is set last.
            try
            {
                _cd.Dispose();
            }
            finally
            {
                base.Dispose();

                _isDisposed = true;
            }
        }       

        public override IObservable<string> Title { get; }
        public override DataBoxType Type => TypeStatic;

        private static Optional<IUnitValue[]> TryCreateValues(bool leftPlot, SportEnum sport, GraphStats graphStats, Bookmarks bookmarks, Optional<UnitsNet.Mass> personWeightOpt)
        {
            // Only one plot is supported, so any request for the second plot fails.
            if (!leftPlot)
                throw new NotSupportedException("AnalysisEntryGraphTorqueZ does not support 2 plots");

	        // If graphStats or the impact bookmark is null, the subtraction yields null. For
	        // example, a peak at 1.20 s and an impact at 1.05 s give 0.15 s. The flag is true only
	        // when the bookmarks are not the default ones.
	        var maxTorqueTiming = new UnitValueDuration(graphStats?.Max.Time - bookmarks.Impact?.Time, MaxTorqueTimingTitle, !bookmarks.IsDefault);
	        // Force factor and max torque are both built from the same peak value. One is a plain
	        // number and the other is converted to newton-metres.
	        var forceFactor = new UnitValue(graphStats?.Max.Data, 2, ForceFactorTitle, true);
	        var maxTorque = new UnitValueTorque((graphStats?.Max.Data).NewtonMeters(), MaxTorqueTitle, true, 2);

	        // The array order sets the display order: force factor, max torque, timing.
	        return Optional.Some<IUnitValue[]>(new IUnitValue[] {forceFactor, maxTorque, maxTorqueTiming});
        }

        private static Optional<GraphParams> TryGetGraphParams(IForcePlateView forcePlateView, SportEnum sport, Bookmarks bookmarks, Optional<UnitsNet.Mass> personWeight)
        {
            int factor;
            // For sport value 4 the sign depends on handedness: left-handed gives 1 and
            // right-handed gives -1. Every other sport keeps the plate's sign.
            if (sport == (SportEnum)4)
            {
                factor = forcePlateView.IsLeftHanded ? 1 : -1;
            }
            else
            {
                factor = 1;
            }

            // Without a weight no per-kilogram curve can be built, so no graph is produced.
            if (!personWeight.HasValue)
                return Optional<GraphParams>.None;
            var personWeightValue = personWeight.Value;

            // rangeData is torque per kilogram and horizData is raw torque, and both carry the
            // sign factor. For example, Mz of 30 N·m at 75 kg with factor 1 gives 0.4 and 30.
            var rangeData = forcePlateView.Data.Select(f => new TimeSample<double>(f.Time,  factor * f.Mz.NewtonMeters / personWeightValue.Kilograms)).ToList();
            var horizData = forcePlateView.Data.Select(f => new TimeSample<double>(f.Time,  factor * f.Mz.NewtonMeters)).ToList();

            // Both graph builders pass this same fixed range to GraphParams.
            var range = 1.51.PlusMinus(0.34);

            return Optional.Some(new GraphParams(0d, rangeData, horizData, bookmarks, sport, range, true));
        }

        private static Optional<GraphParams> TryGetGraphParamsTorbetro(ITorbetroForceAnalysis forceAnalysis, SportEnum sport, Bookmarks bookmarks, Optional<UnitsNet.Mass> personWeight, bool isLeftHanded)
        {
            int factor;
            // Every sign here is the opposite of TryGetGraphParams: sport 4 gives -1 for
            // left-handed and 1 for right-handed, and other sports give -1. So a torque Z of 30
            // N·m at 75 kg for another sport plots -0.4 and -30.
            if (sport == (SportEnum)4)
            {
                factor = isLeftHanded ? -1 : 1;
            }
            else
            {
                factor = -1;
            }

            if (!personWeight.HasValue)
                return Optional<GraphParams>.None;
            var personWeightValue = personWeight.Value;

            // Results are checked again here, so a missing result set gives empty series instead
            // of an exception.
            var rangeData = forceAnalysis.Results.HasValue ? forceAnalysis.Results.Value.Select(f => new TimeSample<double>(f.Time,  factor * f.TorqueTotal.Z.NewtonMeters / personWeightValue.Kilograms)).ToList() : new List<TimeSample<double>>();
            // As in the plate-view path, horizontal data is raw torque.
            var horizData = forceAnalysis.Results.HasValue ? forceAnalysis.Results.Value.Select(f => new TimeSample<double>(f.Time,  factor * f.TorqueTotal.Z.NewtonMeters)).ToList() : new List<TimeSample<double>>();

            var range = 1.51.PlusMinus(0.34);

            return Optional.Some(new GraphParams(0d, rangeData, horizData, bookmarks, sport, range, true));
        }
    }
}

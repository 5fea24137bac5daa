/*
 * Collects graph value series for the analysis entries that are available in playback, through one
 * fluent chain. Init captures every input once. Each TryCreate method checks that its entry type
 * is listed in the playback entry types, asks that entry's factory for values, appends them only
 * when the factory returns some, and returns the same builder so calls chain. BuildValues then
 * flattens the collected arrays, in call order, into one array. The list is never cleared, so a
 * reused instance keeps its earlier results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Types;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Entries
{
    public sealed class GraphValuesBuilder
    {
        /// <summary>
        /// Gate for every TryCreate method: only entry types listed in its Playback collection
        /// produce values.
        /// </summary>
        private readonly AnalysisEntryTypes _availableEntryTypes;
        private readonly SportEnum _sport;
        private readonly ActivityEnum _activity;
        /// <summary>
        /// Passed to the force and torque factories together with _graphStatsAbsolute; the CoP,
        /// angular momentum and vertical velocity entries receive only this percentage set.
        /// </summary>
        private readonly GraphStats _graphStatsPercentage;
        private readonly GraphStats _graphStatsAbsolute;
        private readonly UnitSystemType _unitSystemType;
        /// <summary>
        /// Read only by TryCreateCopVelocity, which passes on the view's distribution analysis, or
        /// null when there is no view.
        /// </summary>
        private readonly Optional<ICenterOfPressureView> _copViewOpt;
        /// <summary>
        /// The initial centre of mass and its analysis are used only by the angular momentum entry.
        /// </summary>
        private readonly Length3 _initialCom;
        private readonly IInitialCenterOffMassAnalysis _initialComAnalysis;
        private readonly BookmarkList _bookmarks;
        /// <summary>
        /// Optional body weight handed to the force and plate torque factories unchanged; those
        /// factories deal with its absence.
        /// </summary>
        private readonly Optional<Mass> _personWeightOpt;
        /// <summary>
        /// Holds one element per TryCreate call whose factory produced values, in call order; each
        /// element carries that entry's whole array of series.
        /// </summary>
        private readonly List<Optional<GraphValues[]>> _graphValues = new();

        /// <summary>
        /// Private, so instances come only from Init.
        /// </summary>
        private GraphValuesBuilder(AnalysisEntryTypes availableEntryTypes,
                                   SportEnum sport,
                                   ActivityEnum activity,
                                   GraphStats graphStatsPercentage,
                                   GraphStats graphStatsAbsolute,
                                   UnitSystemType unitSystemType,
                                   Optional<ICenterOfPressureView> copViewOpt,
                                   Length3 initialCom,
                                   IInitialCenterOffMassAnalysis initialComAnalysis,
                                   BookmarkList bookmarks,
                                   Optional<Mass> personWeightOpt)
        {
            _availableEntryTypes = availableEntryTypes;
            _sport = sport;
            _activity = activity;
            _graphStatsPercentage = graphStatsPercentage;
            _graphStatsAbsolute = graphStatsAbsolute;
            _unitSystemType = unitSystemType;
            _copViewOpt = copViewOpt;
            _initialCom = initialCom;
            _initialComAnalysis = initialComAnalysis;
            _bookmarks = bookmarks;
            _personWeightOpt = personWeightOpt;
        }

        /// <summary>
        /// Static start of a chain that only forwards its arguments to the constructor, giving the
        /// typical shape Init(...).TryCreateForceX().TryCreateCopX().BuildValues().
        /// </summary>
        public static GraphValuesBuilder Init(AnalysisEntryTypes availableEntryTypes,
                                              SportEnum sport,
                                              ActivityEnum activity,
                                              GraphStats graphStatsPercentage,
                                              GraphStats graphStatsAbsolute,
                                              UnitSystemType unitSystemType,
                                              Optional<ICenterOfPressureView> copViewOpt,
                                              Length3 initialCom,
                                              IInitialCenterOffMassAnalysis initialComAnalysis,
                                              BookmarkList bookmarks,
                                              Optional<Mass> personWeightOpt)
        {
            return new GraphValuesBuilder(availableEntryTypes,
                                          sport,
                                          activity,
                                          graphStatsPercentage,
                                          graphStatsAbsolute,
                                          unitSystemType,
                                          copViewOpt,
                                          initialCom,
                                          initialComAnalysis,
                                          bookmarks,
                                          personWeightOpt);
        }

        public GraphValuesBuilder TryCreateForceX()
        {
            // When the entry type is not available in playback the call does nothing and returns
            // the unchanged builder, so the rest of the chain still runs.
            if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphForceX)))
                return this;

            var gvOpt = AnalysisEntryGraphForceX.TryCreateValue(
                _sport,
                _activity,
                _graphStatsPercentage,
                _graphStatsAbsolute,
                _bookmarks,
                _personWeightOpt);

            // Appends only when the factory yields values; calling this method a second time runs
            // the factory again and appends its result again, because duplicates are not filtered.
            _ = gvOpt.IfHasValue(gv => _graphValues.Add(gv));
            return this;
        }

        public GraphValuesBuilder TryCreateForceY()
        {
            if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphForceY)))
                return this;

            var gvOpt = AnalysisEntryGraphForceY.TryCreateValue(
                _sport,
                _activity,
                _graphStatsPercentage,
                _graphStatsAbsolute,
                _bookmarks,
                _personWeightOpt);

            _ = gvOpt.IfHasValue(gv => _graphValues.Add(gv));
            return this;
        }

        public GraphValuesBuilder TryCreateForceZ()
        {
            if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphForceZ)))
                return this;

            var gvOpt = AnalysisEntryGraphForceZ.TryCreateValues(
                _sport,
                _activity,
                _graphStatsPercentage,
                _graphStatsAbsolute,
                _bookmarks,
                _personWeightOpt);

            _ = gvOpt.IfHasValue(gv => _graphValues.Add(gv));
            return this;
        }

        public GraphValuesBuilder TryCreateTorquePlateX()
        {
            if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphTorquePlateX)))
                return this;

            var gvOpt = AnalysisEntryGraphTorquePlateX.TryCreateValues(
                _sport,
                _activity,
                _graphStatsPercentage,
                _graphStatsAbsolute,
                _bookmarks,
                _personWeightOpt);

            _ = gvOpt.IfHasValue(gv => _graphValues.Add(gv));
            return this;
        }

        public GraphValuesBuilder TryCreateTorquePlateY()
        {
            if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphTorquePlateY)))
                return this;

            var gvOpt = AnalysisEntryGraphTorquePlateY.TryCreateValues(
                _sport,
                _activity,
                _graphStatsPercentage,
                _graphStatsAbsolute,
                _bookmarks,
                _personWeightOpt);

            _ = gvOpt.IfHasValue(gv => _graphValues.Add(gv));
            return this;
        }

        public GraphValuesBuilder TryCreateTorquePlateZ()
        {
            if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphTorquePlateZ)))
                return this;

            var gvOpt = AnalysisEntryGraphTorquePlateZ.TryCreateValues(
                _sport,
                _activity,
                _graphStatsPercentage,
                _graphStatsAbsolute,
                _bookmarks,
                _personWeightOpt);

            _ = gvOpt.IfHasValue(gv => _graphValues.Add(gv));
            return this;
        }

        public GraphValuesBuilder TryCreateTorquePersonZ()
        {
            if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphTorquePersonZ)))
                return this;

            // The person torque entry needs no sport, activity or body weight, only the two stat
            // sets and the bookmarks.
            var gvOpt = AnalysisEntryGraphTorquePersonZ.TryCreateValues(
                _graphStatsPercentage,
                _graphStatsAbsolute,
                _bookmarks);

            _ = gvOpt.IfHasValue(gv => _graphValues.Add(gv));
            return this;
        }

        public GraphValuesBuilder TryCreateCopX()
        {
            if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphCoPX)))
                return this;

            // Center of pressure X is built from the percentage stats alone.
            var gvOpt = AnalysisEntryGraphCoPX.TryCreateValues(_graphStatsPercentage);

            _ = gvOpt.IfHasValue(gv => _graphValues.Add(gv));
            return this;
        }

        public GraphValuesBuilder TryCreateCopY()
        {
            if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphCoPY)))
                return this;

            var gvOpt = AnalysisEntryGraphCoPY.TryCreateValues(_graphStatsPercentage);

            _ = gvOpt.IfHasValue(gv => _graphValues.Add(gv));
            return this;
        }

        public GraphValuesBuilder TryCreateCopVelocity()
        {
            // The CoP velocity X entry type alone gates this method; its values come from the
            // bookmarks and the CoP distribution analysis.
            if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphCoPVelocityX)))
                return this;

            var gvOpt = AnalysisEntryGraphCoPVelocityX.TryCreateValues(
                _bookmarks,
                _copViewOpt.ConvertOr(copView => copView.DistributionAnalysis, () => null));

            _ = gvOpt.IfHasValue(gv => _graphValues.Add(gv));
            return this;
        }

        public GraphValuesBuilder TryCreateAngularMomentum()
        {
            if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphAngMom)))
                return this;

            // Angular momentum draws on the initial centre of mass and its analysis rather than on
            // the force inputs.
            var gvOpt = AnalysisEntryGraphAngMom.TryCreateValues(
                _graphStatsPercentage,
                _initialCom,
                _initialComAnalysis,
                _bookmarks);

            _ = gvOpt.IfHasValue(gv => _graphValues.Add(gv));
            return this;
        }

        public GraphValuesBuilder TryCreateVerticalVelocity()
        {
            if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphVerticalVelocity)))
                return this;

            // Only this entry receives the unit system setting.
            var gvOpt = AnalysisEntryGraphVerticalVelocity.TryCreateValues(
                _unitSystemType,
                _graphStatsPercentage,
                _bookmarks);

            _ = gvOpt.IfHasValue(gv => _graphValues.Add(gv));
            return this;
        }

        public Optional<GraphValues[]> BuildValues()
        {
            // Skips entries without a value and concatenates the rest in call order. For example,
            // ForceX yielding [a, b], then CopY yielding nothing, then CopX yielding [c] gives [a,
            // b, c]. With nothing collected, the result is an empty array.
            return _graphValues
                   .Where(item => item.HasValue)
                   .SelectMany(item => item.Value)
                   .ToArray();
        }
    }
}

/*
 * Bundles a system state, view mode, sport, optional take analysis and the playback and live entry
 * lists into one object with get-only properties. Equality compares the enums by value, the sport
 * and analysis by reference and both entry lists element by element in order. Two instances built
 * from the same objects and the same entry orders therefore compare equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData.Kernel;
using TelnoRen.Common;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.ProgramSettings.Gui;

namespace TelnoRen.ViewModel.Analysis.DataBoxes
{
    public class DataboxFilteringArguments
    {
        public DataboxFilteringArguments(SystemStateEnum systemState, ViewMode viewMode, SportDescription sport, Optional<TakeAnalysis> analysis, IList<IAnalysisEntry> analysisEntriesPlayback, IList<IAnalysisEntry> analysisEntriesLive )
        {
            SystemState = systemState;
            ViewMode = viewMode;
            Sport = sport;
            Analysis = analysis;

            // Both entry lists must be non-null because Equals calls SequenceEqual on them; sport
            // and analysis are stored as given.
            AnalysisEntriesPlayback = analysisEntriesPlayback ?? throw new ArgumentNullException();
            AnalysisEntriesLive = analysisEntriesLive ?? throw new ArgumentNullException( nameof(analysisEntriesLive) );
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Requires an exact type match, so a derived instance never equals a base one with the
            // same values.
            if (obj.GetType() != GetType())
                return false;

            return Equals((DataboxFilteringArguments) obj);
        }

        private bool Equals(DataboxFilteringArguments other)
        {
            // An empty analysis equals only another empty one, and two present analyses must be
            // the same instance.
            if (Analysis.HasValue !=  other.Analysis.HasValue)
                return false;

            if (Analysis.HasValue)
            {
                if (!ReferenceEquals(Analysis.Value, other.Analysis.Value))
                    return false;
            }

            // SequenceEqual needs the same entries in the same order, so lists [a, b] and [b, a]
            // are unequal.
            return SystemState == other.SystemState && ViewMode == other.ViewMode && ReferenceEquals(Sport, other.Sport) && AnalysisEntriesPlayback.SequenceEqual(other.AnalysisEntriesPlayback) && AnalysisEntriesLive.SequenceEqual(other.AnalysisEntriesLive);
        }

        public SystemStateEnum SystemState { get; }
        public ViewMode ViewMode { get; }
        public SportDescription Sport { get; }
        public Optional<TakeAnalysis> Analysis { get; }

        public IList<IAnalysisEntry> AnalysisEntriesPlayback { get; }
        public IList<IAnalysisEntry> AnalysisEntriesLive { get; }
    }
}

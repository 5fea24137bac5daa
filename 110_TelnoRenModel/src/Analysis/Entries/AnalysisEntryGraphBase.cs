using DynamicData;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.TimeLine;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using Splat;
using TelnoRen.Model.Interfaces.Analysis;
using System;
using System.Reactive;
using System.Reactive.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Analysis.Entries
{
    /// <summary>
    /// Represents the base class for all Analysis Entries
    /// 
    /// Naming Convention:
    /// 
	/// Type Name:  "IAnalysisEntry{type_of_metric_results_supported}Base"
	/// File Name:  "{type_of_metric_results_supported}.cs"
    /// 
    /// </summary>
    public abstract class AnalysisEntryGraphBase : AnalysisEntryBase, IAnalysisEntryGraphBase
    {
        /// <summary>
        /// Should return all the graphs currently associated with Analysis Entry
        /// </summary>
        public abstract IObservableList<IAnalysisEntryGraphEntry> Graphs { get; }

		/// <summary>
		/// Returns whether the entry is busy.
		/// </summary>
		public abstract IObservable<bool> IsBusy { get; }

		/// <summary>
		/// Returns the state of the playback.
		/// </summary>
		public abstract IObservable<TimeLineState> State { get; }

		/// <summary>
		/// Returns the duration of the loaded source.
		/// </summary>
		public abstract IObservable<TimeSpan> Duration { get; }

		/// <summary>
		/// Abstract like the other members, so each concrete entry supplies its own device layout;
		/// this base class stores no value of its own.
		/// </summary>
		public abstract DeviceLayoutSetting ActiveLayout { get; }

		/// <summary>
		/// Exposes the pressure plate hardware version as the interface type, so callers depend on
		/// ISensorPlateVersion rather than on a concrete version class.
		/// </summary>
		public abstract ISensorPlateVersion SensorPlateVersion { get; }
    }
}

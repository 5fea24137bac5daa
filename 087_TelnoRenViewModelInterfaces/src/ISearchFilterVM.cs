/*
 * Gathers the library search filters (sport, activity, session mode, club, shaft fitting, launch
 * monitor, rating and motion capture). Each has its own filter view-model and flags for whether it
 * is checked or shown.
 */
using System;
using System.Reactive;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils;
using ReactiveUI;
using Splat;
using TelnoRen.ViewModel.Interfaces.Library.Filters;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ISearchFilterVM : IDisposable
    {
        ISportFilterVM SportFilterVM { get; }

		IActivityFilterVM ActivityFilterVM { get; }

		ISessionModeFilterVM SessionModeFilterVM { get; }

		IClubFilterVM ClubFilter { get; }
        
		IShaftFittingFilterVM ShaftFittingFilter { get; }

        /// <summary>
        /// SportChecked and SearchVisible have setters, while the other Checked flags are
        /// read-only.
        /// </summary>
        bool SportChecked { get; set; }

        bool SearchVisible { get; set; }
        bool ClubChecked { get; }
        bool ShaftFittingChecked { get; }

        bool LaunchmonitorChecked { get; }
        bool MotionCaptureChecked { get; }

        ILaunchMonitorFilterVM LaunchMonitorFilter { get; }

        IRatingFilterVM RatingFilterVM { get; }

        IMotionCaptureFilterVM MotionCaptureFilter { get; }

        bool RatingChecked { get; }
        /// <summary>
        /// ShowClubs, ShowShaftFitting and ShowLaunchMonitor are read-only.
        /// </summary>
        bool ShowClubs { get; }

        bool ShowShaftFitting { get; }
        bool ShowLaunchMonitor { get; }

	    bool ActivityChecked { get; }

	    bool SessionModeChecked { get; }

	    /// <summary>
	    /// These Show flags are write-only, the reverse of the read-only ones above, so these
	    /// sections are switched from outside.
	    /// </summary>
	    bool ShowActivities {set;}

	    bool ShowSessionMode { set; }
	    bool ShowMotionCapture { set; }
    }
}

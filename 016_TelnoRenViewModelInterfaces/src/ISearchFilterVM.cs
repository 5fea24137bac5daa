using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.ViewModel.Interfaces.Library.Filters;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Actually a filter, but a wrapper around a filter so something the UI can
/// collect and iterate over. Each instance is a pure filter, eventually... SearchFilters helps
/// manage these collections of pure filters
/// </summary>
public interface ISearchFilter : IEquatable<ISearchFilter>
{
    /// <summary>
    /// Filter function, returns true if it was filtered out, false if it passes
    /// </summary>
    /// <returns>false means visible true means hidden</returns>
    bool FilterVM(IExplorerTakeVM vm);
    
    /// <summary>
    /// Groups filters of one kind so a group can be found and removed together.
    /// </summary>
    string FilterGroupId { get; }
}

/// <summary>
/// Represents (hold onto) all the filters for a given monitor or however you want to scope (mostly monitor or monitors..)
/// </summary>
public interface ISearchFilterVM : IDisposable
{
    ISportFilterVM SportFilterVM { get; }

    IActivityFilterVM ActivityFilterVM { get; }

    ISessionModeFilterVM SessionModeFilterVM { get; }
    
    IClubFilterVM ClubFilter { get; }

    IShaftFittingFilterVM ShaftFittingFilter { get; }



    /// <summary>
    /// One of the few settable flags; the other Checked values come from their filter VMs.
    /// </summary>
    bool SportChecked { get; set; }

    bool SearchVisible { get; set; }

    bool ClubChecked { get; }

    bool ShaftFittingChecked { get; }

    bool LaunchmonitorChecked { get; }

    bool MotionCaptureChecked { get; }

    ILaunchMonitorFilterVM LaunchMonitorFilter { get;}
    
    IRatingFilterVM RatingFilterVM { get;  }

    IMotionCaptureFilterVM MotionCaptureFilter { get;  }

    bool RatingChecked { get; }

    bool ShowClubs { get; }

    bool ShowShaftFitting { get; }

    bool ShowLaunchMonitor { get; }

    bool ActivityChecked { get; }

    bool SessionModeChecked { get; }

    /// <summary>
    /// Write-only switches that show or hide a filter section without changing what it filters.
    /// </summary>
    bool ShowActivities { set; }

    bool ShowSessionMode { set; }

    bool ShowMotionCapture { set; }
}

/// <summary>
/// The list of active filters the takes are checked against.
/// </summary>
public interface ISearchFiltersVM : IDisposable
{
    /// <summary>
    /// List of filters... Filtered by the user
    /// </summary>
    DynamicData.IObservableList<ISearchFilter> SearchFilters { get; }

    void AddSearchFilters(IEnumerable<ISearchFilter> searchFilters);

    void AddSearchFilter(ISearchFilter filter);

    /// <summary>
    /// Remove the given filters
    /// </summary>
    void RemoveSearchFilters(List<ISearchFilter> searchFilters);

    /// <summary>
    /// Remove the given filter
    /// </summary>
    void RemoveSearchFilter(ISearchFilter filter);

    /// <summary>
    /// Batches several changes into one edit so subscribers see a single update.
    /// </summary>
    void Edit(Action<DynamicData.IExtendedList<ISearchFilter>> action);
}

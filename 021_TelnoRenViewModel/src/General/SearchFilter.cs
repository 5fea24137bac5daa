/*
 * Filters that decide which IExplorerTakeVM items pass. Each implements ISearchFilter with an
 * equality test against another filter, a FilterVM predicate and a FilterGroupId string. Most
 * filters compare one property of the take with a stored value. The shaft filter lets every take
 * through when no shaft is set. The launch monitor filter tests a measured value against a range
 * widened by one percent of that value.
 */
using System;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Analysis.UnitValue;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General;

/// <summary>
/// Besides the record's generated equality, the explicit Equals below matches only another activity
/// filter with the same nullable Activity.
/// </summary>
public sealed record SearchFilterActivity : ISearchFilter
{
    public readonly ActivityEnum? Activity;

    public SearchFilterActivity(ActivityEnum? activity)
    {
        Activity = activity;
    }

    public bool Equals(ISearchFilter? other) => other is SearchFilterActivity otherTyped && otherTyped.Activity == Activity;

    /// <summary>
    /// A null Activity matches only takes whose Activity is also null.
    /// </summary>
    public bool FilterVM(IExplorerTakeVM vm) => vm.Activity == Activity;
    public string FilterGroupId => "activity filter";
}

public sealed class SearchFilterInclusiveClub(int includeClubID) : ISearchFilter
{
    public readonly int IncludeClubID = includeClubID;

    /// <summary>
    /// A null or differently typed other yields a null int?, which never equals IncludeClubID, so
    /// the result is false.
    /// </summary>
    public bool Equals(ISearchFilter? other) => IncludeClubID == (other as SearchFilterInclusiveClub)?.IncludeClubID;

    public bool FilterVM(IExplorerTakeVM vm) => vm.SelectedClubID == IncludeClubID;

    public string FilterGroupId => "club filters group";
}

public sealed class SearchFilterLaunchMonitor : ISearchFilter
{
    /// <summary>
    /// Two launch monitor filters count as equal when the type matches and both bounds differ by
    /// less than 0.001.
    /// </summary>
    private const double Epsilon = 0.001;

    private readonly UnitValueVMFactory _unitValueVMFactory;

    public readonly double IntervalStart;
    public readonly double IntervalStop;
    public readonly LaunchMonitorFilterType Type;

    public SearchFilterLaunchMonitor(UnitValueVMFactory unitValueVMFactory, LaunchMonitorFilterType type,
        double intervalStart, double intervalStop)
    {
        _unitValueVMFactory = unitValueVMFactory;

        IntervalStart = intervalStart;
        IntervalStop = intervalStop;
        Type = type;
    }

    public bool Equals(ISearchFilter? other)
    {
        if(other is not SearchFilterLaunchMonitor otherTyped)
            return false;

        return Type == otherTyped.Type &&
               Math.Abs(IntervalStart - otherTyped.IntervalStart) < Epsilon &&
               Math.Abs(IntervalStop - otherTyped.IntervalStop) < Epsilon;
    }

    /// <summary>
    /// Carry is converted by the length factory and compared by its ValueInUnit. Takes with no
    /// smash factor or spin rate are excluded, and an unknown type throws.
    /// </summary>
    public bool FilterVM(IExplorerTakeVM vm) =>
        Type switch
        {
            LaunchMonitorFilterType.Carry =>
                IsBetween(IntervalStart, IntervalStop,
                    _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(vm.ValuesForFiltering.Carry)
                                       .ValueInUnit),
            LaunchMonitorFilterType.SmashFactor => vm.ValuesForFiltering.SmashFactor is { } value &&
                                                   IsBetween(IntervalStart, IntervalStop, value),
            LaunchMonitorFilterType.SpinRate => vm.ValuesForFiltering.SpinRate is { } value &&
                                                IsBetween(IntervalStart, IntervalStop,
                                                    value.RevolutionsPerMinute),
            _ => throw new ArgumentOutOfRangeException("launchMonitorFilterType")
        };

    public string FilterGroupId => "launch monitor parameter " + Guid.NewGuid();

    /// <summary>
    /// Widens both bounds by one percent of the value: for value 200 the delta is 2, so 200 passes
    /// a range of 150 to 198 because 200 &lt;= 198 + 2.
    /// </summary>
    private static bool IsBetween(double start, double stop, double value)
    {
        var roundingDelta = value / 100;
        return value >= start - roundingDelta && value <= stop + roundingDelta;
    }
}

public sealed class SearchFilterMotionCapture(bool isHasMotionCaptureChecked) : ISearchFilter
{
    public bool IsHasMotionCaptureChecked { get; } = isHasMotionCaptureChecked;

    /// <summary>
    /// A null or differently typed other gives null, which never equals a bool, so the result is
    /// false.
    /// </summary>
    public bool Equals(ISearchFilter? other) =>
        (other as SearchFilterMotionCapture)?.IsHasMotionCaptureChecked == IsHasMotionCaptureChecked;

    public bool FilterVM(IExplorerTakeVM vm) => vm.HasMotionCapture == IsHasMotionCaptureChecked;

    public string FilterGroupId => "motion capture filter";
}

public sealed class SearchFilterRating(RatingEnum rating) : ISearchFilter
{
    public readonly RatingEnum Rating = rating;

    /// <summary>
    /// As with the other filters, a non-rating other compares null with Rating and returns false.
    /// </summary>
    public bool Equals(ISearchFilter? other) => (other as SearchFilterRating)?.Rating == Rating;

    public bool FilterVM(IExplorerTakeVM vm) => vm.Rating == Rating;

    public string FilterGroupId => "rating filter";
}

public sealed record SearchFilterSessionMode : ISearchFilter
{
    public readonly SessionModeEnum? SessionMode;

    public SearchFilterSessionMode(SessionModeEnum? sessionMode)
    {
        SessionMode = sessionMode;
    }

    public bool Equals(ISearchFilter? other) => other is SearchFilterSessionMode otherTyped && otherTyped.SessionMode == SessionMode;

    /// <summary>
    /// A null SessionMode matches only takes whose SessionMode is also null.
    /// </summary>
    public bool FilterVM(IExplorerTakeVM vm) => vm.SessionMode == SessionMode;

    public string FilterGroupId => "session mode filter";
}

public sealed class SearchFilterShaftFitting(PelviRaShaftEnum? shaftFitting) : ISearchFilter
{
    private readonly PelviRaShaftEnum? _shaftFitting = shaftFitting;

    public bool Equals(ISearchFilter? other)
    {
        if(other is SearchFilterShaftFitting otherTyped)
            return otherTyped._shaftFitting == _shaftFitting;

        return false;
    }

    public string FilterGroupId => "shift fitting filter";

    public bool FilterVM(IExplorerTakeVM vm)
    {
        // No shaft chosen means the filter accepts every take.
        if(_shaftFitting is not null)
            return vm.PelviRaShaft == _shaftFitting;

        return true;
    }
}

/// <summary>
/// Sport is not nullable here, unlike the activity and session mode filters, so every take is
/// checked against one concrete sport.
/// </summary>
public sealed class SearchFilterSport(SportEnum sport) : ISearchFilter
{
    public readonly SportEnum Sport = sport;

    public bool Equals(ISearchFilter? other) => other is SearchFilterSport otherTyped && otherTyped.Sport == Sport;

    public bool FilterVM(IExplorerTakeVM vm) => vm.Sport == Sport;

    public string FilterGroupId => "sport filter";
}

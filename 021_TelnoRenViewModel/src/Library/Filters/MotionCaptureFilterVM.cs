/*
 * Turns a motion-capture checkbox into one search filter in the shared search-filters collection.
 * Active gates the work. While Active is true, each change of IsHasMotionCaptureChecked removes
 * the filter added before and adds a SearchFilterMotionCapture with the checkbox value. Turning
 * Active off removes the held filter and clears the checkbox.
 */
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.Generic;
using TelnoRen.ViewModel.General;

namespace TelnoRen.ViewModel.Library.Filters;

public sealed class MotionCaptureFilterVM : MelraLin.WPF.VM.ViewModelBase, IMotionCaptureFilterVM
{
    private readonly ISearchFiltersVM _searchFiltersVM;

    public MotionCaptureFilterVM(
        ISearchFiltersVM searchFiltersVM)
    {
        if (searchFiltersVM == null) throw new ArgumentNullException("searchFiltersVM");
        _searchFiltersVM = searchFiltersVM;
        _activeFilters = new List<ISearchFilter>();
    }

    private bool _active;
    public bool Active
    {
        get
        {
            return _active;
        }
        set
        {
            // Every set to false runs the reset below, even if the value was already false.
            // Setting it to true adds no filter until the checkbox value changes.
            base.SetValue(ref _active, value, false, "Active");

            if (!_active)
            {
                ResetFilters();
                IsHasMotionCaptureChecked = false;
            }
        }
    }

    private bool _isHasMotionCaptureChecked;
    public bool IsHasMotionCaptureChecked
    {
        get
        {
            return _isHasMotionCaptureChecked;
        }
        set
        {
            if (base.SetValue(ref _isHasMotionCaptureChecked, value, false, "IsHasMotionCaptureChecked"))
            {
                if (!_active)
                {
                    return;
                }
                ResetFilters();
                // An unchecked box still adds a filter. With Active on, checking and then
                // unchecking leaves one SearchFilterMotionCapture(false) in the collection.
                AddNewMotionCaptureFilter(value);
            }
        }
    }

    /// <summary>
    /// Only ever holds the filter from the last add, because ResetFilters clears it before each new
    /// one.
    /// </summary>
    private readonly List<ISearchFilter> _activeFilters;
    private void AddNewMotionCaptureFilter(bool isHasMotionCaptureChecked)
    {
        var motionCaptureFilter = new SearchFilterMotionCapture(isHasMotionCaptureChecked);
        _activeFilters.Add(motionCaptureFilter);
        _searchFiltersVM.AddSearchFilters(_activeFilters);
    }

    private void ResetFilters()
    {
        _searchFiltersVM.RemoveSearchFilters(_activeFilters);
        _activeFilters.Clear();
    }
}

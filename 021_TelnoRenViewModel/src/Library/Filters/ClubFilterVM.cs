/*
 * Turns club selections into search filters. Seven per-category selection lists are merged into
 * one DynamicData pipeline, which wraps each selected club's id in an inclusive-club filter and
 * adds it to, or removes it from, the search filters view model. Each category check flag either
 * fills its list with every club of that category from the golf clubs view model or clears it.
 * Turning Active off clears all lists and flags. The lists are public, so a view can also add or
 * remove single clubs, and each such change takes the same path; disposing ends the pipeline and
 * disposes the search filters view model.
 */
using MelraLin.DomainModel.Core;
using MelraLin.WPF.VM;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using DynamicData.Binding;

namespace TelnoRen.ViewModel.Library.Filters;

/// <summary>
/// Creates and removes search filters for the selected clubs of each category - Driver, Wood, Hybrid, Iron, Wedge, Putter, Others.
/// </summary>
public sealed class ClubFilterVM : ViewModelBase, IClubFilterVM, IDisposable
{
    #region private fields

    private bool _active;
    private bool _isDriversChecked;
    private bool _isHybridsChecked;
    private bool _isWoodsChecked;
    private bool _isPuttersChecked;
    private bool _isIronsChecked;
    private bool _isWedgesChecked;
    private readonly ISearchFiltersVM _searchFiltersVM;
    /// <summary>
    /// Holds the pipeline subscription built in the constructor; disposing it stops the syncing of
    /// selections to filters.
    /// </summary>
    private readonly DisposableGroup _cd = [];
    private bool _isDisposed;
    private readonly IGolfClubsVM _golfClubsVM;

    //per club type
    private readonly ObservableCollection<IGolfClubVM> _selectedDrivers = [];
    private readonly ObservableCollection<IGolfClubVM> _selectedWoods = [];
    private readonly ObservableCollection<IGolfClubVM> _selectedHybrids = [];
    private readonly ObservableCollection<IGolfClubVM> _selectedWedges = [];
    private readonly ObservableCollection<IGolfClubVM> _selectedIrons = [];
    private readonly ObservableCollection<IGolfClubVM> _selectedPutters = [];
    private readonly ObservableCollection<IGolfClubVM> _selectedOthers = [];

    #endregion

    #region constructor

    public ClubFilterVM(
        ISearchFiltersVM searchFiltersVM, IGolfClubsVM golfClubsVM)
    {
        _searchFiltersVM = searchFiltersVM ?? throw new ArgumentNullException(nameof(searchFiltersVM));
        _golfClubsVM = golfClubsVM ?? throw new ArgumentNullException(nameof(golfClubsVM));

        // Or merges the seven change sets, so a club counts as selected while it sits in any of
        // the lists. Transform builds one filter object per added club and hands that same object
        // to the removal callback, so RemoveSearchFilter gets the instance AddSearchFilter was
        // given. Passing true makes the removal callback also run for each club still selected
        // when this subscription is disposed, so those filters leave the shared list too.
        _cd.Add(_selectedDrivers.ToObservableChangeSet()
            .Or(_selectedWoods.ToObservableChangeSet())
            .Or(_selectedHybrids.ToObservableChangeSet())
            .Or(_selectedIrons.ToObservableChangeSet())
            .Or(_selectedWedges.ToObservableChangeSet())
            .Or(_selectedPutters.ToObservableChangeSet())
            .Or(_selectedOthers.ToObservableChangeSet())
            .Transform(v => new SearchFilterInclusiveClub(v.Club.id))
            .OnItemAdded(_searchFiltersVM.AddSearchFilter)
            .OnItemRemoved(_searchFiltersVM.RemoveSearchFilter,true)
            .Subscribe());
    }

    #endregion

    #region IClubFilterVM implementation

    /// <summary>
    /// Category lists are read from the golf clubs view model on every access, not stored here;
    /// SelectClubCategory uses them as the source of clubs to add.
    /// </summary>
    public ReadOnlyCollection<IGolfClubVM> Drivers => _golfClubsVM.Drivers;
    public ReadOnlyCollection<IGolfClubVM> Woods => _golfClubsVM.Woods;
    public ReadOnlyCollection<IGolfClubVM> Hybrids => _golfClubsVM.Hybrids;
    public ReadOnlyCollection<IGolfClubVM> Wedges => _golfClubsVM.Wedges;
    public ReadOnlyCollection<IGolfClubVM> Irons => _golfClubsVM.Irons;
    public ReadOnlyCollection<IGolfClubVM> Putters => _golfClubsVM.Putters;
    public ReadOnlyCollection<IGolfClubVM> Others => _golfClubsVM.Others;

    /// <summary>
    /// Exposed as mutable collections so a view can bind single-club selections; a direct add or
    /// remove goes through the same pipeline as a category check.
    /// </summary>
    public ObservableCollection<IGolfClubVM> SelectedDrivers => _selectedDrivers;
    public ObservableCollection<IGolfClubVM> SelectedWoods => _selectedWoods;
    public ObservableCollection<IGolfClubVM> SelectedIrons => _selectedIrons;
    public ObservableCollection<IGolfClubVM> SelectedOthers => _selectedOthers;
    public ObservableCollection<IGolfClubVM> SelectedPutters => _selectedPutters;
    public ObservableCollection<IGolfClubVM> SelectedHybrids => _selectedHybrids;
    public ObservableCollection<IGolfClubVM> SelectedWedges => _selectedWedges;

    public bool Active
    {
        get => _active;
        set
        {
            SetValue(ref _active, value);

            // Only switching off acts; turning Active on leaves the current selections and flags
            // as they are.
            if (!_active)
            {
                ResetSelection();
            }
        }
    }

    /// <summary>
    /// Clears all seven lists, including Others, which has no check flag, then drops the flags. The
    /// flag setters then call UnSelectClubCategory on lists that are already empty, so each filter
    /// is removed only once.
    /// </summary>
    private void ResetSelection()
    {
        _selectedDrivers.Clear();
        _selectedWoods.Clear();
        _selectedIrons.Clear();
        _selectedOthers.Clear();
        _selectedPutters.Clear();
        _selectedHybrids.Clear();
        _selectedWedges.Clear();
        
        IsDriversChecked= false;
        IsWoodsChecked= false;
        IsIronsChecked= false;
        IsPuttersChecked= false;
        IsHybridsChecked= false;
        IsWedgesChecked = false;
    }

    public bool IsDriversChecked
    {
        get => _isDriversChecked;
        set
        {
            // The equality guard keeps a repeated set from running the select or clear step again,
            // for example when ResetSelection sets false on a flag that is already unchecked. The
            // other flag setters follow the same pattern.
            if (_isDriversChecked == value)
                return;

            
            SetValue(ref _isDriversChecked, value);

           // Checking adds every driver; unchecking clears all selected drivers, including ones
           // the user picked one by one before the category was checked.
           if (_isDriversChecked)
                SelectClubCategory(ClubTypeEnum.Driver);
            else
                UnSelectClubCategory(ClubTypeEnum.Driver);

        }
    }

    public bool IsHybridsChecked
    {
        get => _isHybridsChecked;
        set
        {
            if (_isHybridsChecked == value)
                return;

            SetValue(ref _isHybridsChecked, value);

            if (_isHybridsChecked)
                SelectClubCategory(ClubTypeEnum.Hybrid);
            else
                UnSelectClubCategory(ClubTypeEnum.Hybrid);
        }
    }

    public bool IsWoodsChecked
    {
        get => _isWoodsChecked;
        set
        {
            if (_isWoodsChecked == value)
                return;



            SetValue(ref _isWoodsChecked, value);

            if (_isWoodsChecked)
                SelectClubCategory(ClubTypeEnum.Wood);
            else
                UnSelectClubCategory(ClubTypeEnum.Wood);

        }
    }

    public bool IsPuttersChecked
    {
        get => _isPuttersChecked;
        set
        {
            if (_isPuttersChecked == value)
                return;
            SetValue(ref _isPuttersChecked, value);

            if (_isPuttersChecked)
                SelectClubCategory(ClubTypeEnum.Putter);
            else
                UnSelectClubCategory(ClubTypeEnum.Putter);

        }
    }

    public bool IsWedgesChecked
    {
        get => _isWedgesChecked;
        set
        {
            if (_isWedgesChecked == value)
                return;
            SetValue(ref _isWedgesChecked, value);

            if (_isWedgesChecked)
                SelectClubCategory(ClubTypeEnum.Wedge);
            else
                UnSelectClubCategory(ClubTypeEnum.Wedge);

        }
    }

    public bool IsIronsChecked
    {
        get => _isIronsChecked;
        set
        {
            if (_isIronsChecked == value)
                return;

            SetValue(ref _isIronsChecked, value);

            if (_isIronsChecked)
                SelectClubCategory(ClubTypeEnum.Iron);
            else
                UnSelectClubCategory(ClubTypeEnum.Iron);

        }
    }

    #endregion

    #region private members

    /// <summary>
    /// Clearing a list removes one filter for each club it held. Only the six categories with check
    /// flags are handled here.
    /// </summary>
    private void UnSelectClubCategory(ClubTypeEnum clubType)
    {

        switch (clubType)
        {
            case ClubTypeEnum.Driver:
                _selectedDrivers.Clear();
                break;
            case ClubTypeEnum.Wood:
                _selectedWoods.Clear();
                break;
            case ClubTypeEnum.Hybrid:
                _selectedHybrids.Clear();
                break;
            case ClubTypeEnum.Iron:
                _selectedIrons.Clear();
                break;
            case ClubTypeEnum.Wedge:
                _selectedWedges.Clear();
                break;
            case ClubTypeEnum.Putter:
                _selectedPutters.Clear();
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(clubType));
        }
    }

    /// <summary>
    /// Adds to the matching selection list the clubs of that category that are not selected yet.
    /// </summary>
    private void SelectClubCategory(ClubTypeEnum clubType)
    {

        switch (clubType)
        {
            case ClubTypeEnum.Driver:
                // The Contains check stops a club that was already picked on its own from being
                // added twice and getting a second filter. Example: with three drivers, one
                // already selected, checking Drivers adds two, leaving three selected clubs and
                // three filters.
                foreach (var clubVM in Drivers.Where(clubVM => !SelectedDrivers.Contains(clubVM)))
                {
                        _selectedDrivers.Add(clubVM);
                }
                break;
            case ClubTypeEnum.Wood:
                foreach (var clubVM in Woods.Where(clubVM => !SelectedWoods.Contains(clubVM)))
                {
                        _selectedWoods.Add(clubVM);
                }
                break;
            case ClubTypeEnum.Hybrid:
                foreach (var clubVM in Hybrids.Where(clubVM =>
                             !SelectedHybrids.Contains(clubVM)))
                {
                       _selectedHybrids.Add(clubVM);
                }
                break;
            case ClubTypeEnum.Iron:
                foreach (var clubVM in Irons.Where(clubVM =>
                             !SelectedIrons.Contains(clubVM)))
                {
                       _selectedIrons.Add(clubVM);
                }
                break;
            case ClubTypeEnum.Wedge:
                foreach (var clubVM in Wedges.Where(clubVM =>
                             !SelectedWedges.Contains(clubVM)))
                {
                        _selectedWedges.Add(clubVM);
                }
                break;
            case ClubTypeEnum.Putter:
                foreach (var clubVM in Putters.Where(clubVM =>
                             !SelectedPutters.Contains(clubVM)))
                {
                        _selectedPutters.Add(clubVM);
                }
                break;
            // Any value outside the six handled categories throws ArgumentOutOfRangeException.
            default:
                throw new ArgumentOutOfRangeException(nameof(clubType));

        }

    }


    #endregion

    #region IDisposable

    public void Dispose()
    {
        // Repeated calls return at once.
        if (_isDisposed)
            return;
        try
        {
            // Disposing the subscription first lets the removal callback take out the remaining
            // filters before the search filters view model passed to the constructor is itself
            // disposed.
            _cd.Dispose();
            _searchFiltersVM.Dispose();
        }
        finally
        {
            // Set in finally, so if either disposal throws, later calls still return at once
            // instead of trying again.
            _isDisposed = true;
        }
    }

    #endregion IDisposable

}

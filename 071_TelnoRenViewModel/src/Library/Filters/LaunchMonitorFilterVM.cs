/*
 * Keeps three launch-monitor range filters (carry, spin rate and smash factor) in step with the
 * shared search-filter collection owned by the search filters view model. Each range selector is a
 * FilterBindingVM. Each Update method clamps that selector's upper bound, builds a
 * SearchFilterLaunchMonitor from the selection, records it in _activeSearchFilters under its type,
 * and then either swaps it into the shared collection or adds it there. Setting Active publishes
 * or withdraws all recorded filters at once. Carry bounds are held in meters and converted to the
 * configured distance unit through the factory, while spin rate and smash factor use fixed numeric
 * bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Utils;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.General;
using UnitsNet;

namespace TelnoRen.ViewModel.Library.Filters
{
   /// <summary>
   /// A view model that groups all Library Filter view model fields for launch monitor.
   /// </summary>
   public sealed class LaunchMonitorFilterVM : ReactiveObject, ILaunchMonitorFilterVM, IDisposable
   {
     #region Fields

      /// <summary>
      /// Carry limits are stored as lengths in meters and converted on use; for example, if the
      /// configured unit were yards, the 365 m maximum would surface as about 399.2.
      /// </summary>
      private static readonly Length MinCarry = Length.Zero;
      private static readonly Length MaxCarry = Length.FromMeters(365);
      /// <summary>
      /// Spin rate and smash factor bounds are plain numbers and go into the selectors without any
      /// unit conversion.
      /// </summary>
      private const double MinSpinRateRpm = 0;
      private const double MaxSpinRateRpm = 20000;
      private const double MinSmashFactor = 0;
      private const double MaxSmashFactor = 1.5;

      private readonly UnitValueVMFactory _unitVMFactory;
      private readonly IWorkSessionModel _workModel;
      private readonly ISearchFiltersVM _searchFiltersVM;
      /// <summary>
      /// Holds at most one filter per type, because every write goes through the indexer and
      /// overwrites the previous entry for that key.
      /// </summary>
      private readonly Dictionary<LaunchMonitorFilterType, SearchFilterLaunchMonitor> _activeSearchFilters = new Dictionary<LaunchMonitorFilterType, SearchFilterLaunchMonitor>();

      private bool _active;
      private string _carryTitle;
      private bool _isDisposed;
      #endregion

     #region Constructors

      /// <summary>
      /// An implementation of a view model that manages the launch monitor filter view model fields.
      /// </summary>
      /// <param name="workSessionModel">An interface to the Work Session Model.</param>
      /// <param name="unitVMFactory">A factory to unit value view models.</param>
      /// <param name="searchFiltersVM">An interface to the SearchFilters View Model.</param>
      public LaunchMonitorFilterVM(IWorkSessionModel workSessionModel, UnitValueVMFactory unitVMFactory, ISearchFiltersVM searchFiltersVM)
      {
          _workModel = workSessionModel ?? throw new ArgumentNullException(nameof(workSessionModel));
          _unitVMFactory = unitVMFactory ;
          _searchFiltersVM = searchFiltersVM ?? throw new ArgumentNullException(nameof(searchFiltersVM));

         // Set Initial States
         _workModel.WorkSessionEndedEvent += WorkspaceWorkSessionEndedEvent;

         // Determine the max carry in configured unit
         IUnitValueVM<Length> maxCarryUnitValueVM = _unitVMFactory.Length.GetLaunchMonitorDistanceUnitValue(MaxCarry, "Max Carry", null);
         // The carry maximum is converted once here, so the selector's range and selection both
         // start at the full span in the configured unit.
         CarryTitle = "Carry";
         double initialCarryMax = maxCarryUnitValueVM.ValueInUnit;
         Carry = new FilterBindingVM(this, 0, 5)
         {
            RangeStart = 0,
            RangeStop = initialCarryMax,
            RangeSelectedStart = 0,
            RangeSelectedStop = initialCarryMax,
            Type = LaunchMonitorFilterType.Carry
         };

         // Spin rate
         SpinRate = new FilterBindingVM(this, 0, 500)
         {
            RangeStart = MinSpinRateRpm,
            RangeStop = MaxSpinRateRpm,
            RangeSelectedStart = MinSpinRateRpm,
            RangeSelectedStop = MaxSpinRateRpm,
            Type = LaunchMonitorFilterType.SpinRate
         };

         // Smash factor
         SmashFactor = new FilterBindingVM(this, 2, 0.1)
         {
            RangeStart = MinSmashFactor,
            RangeStop = MaxSmashFactor,
            RangeSelectedStart = MinSmashFactor,
            RangeSelectedStop = MaxSmashFactor,
            Type = LaunchMonitorFilterType.SmashFactor
         };
      }

      /// <inheritdoc/>
      public void Dispose()
      {
         // A second call returns early, so the event handler is never unsubscribed twice.
         if (_isDisposed)
         {
            return;
         }

         // The finally block marks the instance disposed even if the unsubscribe throws.
         try
         {
            _workModel.WorkSessionEndedEvent -= WorkspaceWorkSessionEndedEvent;
         }
         finally
         {
            _isDisposed = true;
         }
      }
      #endregion

     #region Properties

      /// <inheritdoc/>
      public string CarryTitle
      {
         get => _carryTitle;
         set
         {
            // An equal value returns before RaiseAndSetIfChanged, so no PropertyChanged is raised.
            if (_carryTitle == value)
            {
               return;
            }

            this.RaiseAndSetIfChanged(ref _carryTitle, value);
         }
      }

      /// <inheritdoc/>
      public IFilterBindingVM Carry { get; }

      /// <inheritdoc/>
      public IFilterBindingVM SmashFactor { get; }

      /// <inheritdoc/>
      public IFilterBindingVM SpinRate { get; }

      /// <inheritdoc/>
      public bool Active
      {
         get => _active;
         set
         {
            this.RaiseAndSetIfChanged(ref _active, value);
            // When the filter is deactivated, the recorded filters are copied into a list before
            // Clear. This matters because Clear empties the dictionary the removal call would
            // otherwise read from.
            if (!_active)
            {
               List<ISearchFilter> filters = _activeSearchFilters.Values.Cast<ISearchFilter>().ToList();

               _activeSearchFilters.Clear();
               _searchFiltersVM.RemoveSearchFilters(filters);
            }
            else
            {
               // Activation rebuilds all three entries from the current selections, so exactly one
               // filter per type is published, whatever was recorded before.
               SetInitialStates();
               List<ISearchFilter> newfilters = new List<ISearchFilter>(_activeSearchFilters.Select(pair => pair.Value));
               _searchFiltersVM.AddSearchFilters(newfilters);
            }
         }
      }
      #endregion

     #region Methods

      /// <inheritdoc/>
      public void UpdateCarryFilter()
      {
         // Clamp the selected right value, due to the possibility of starting with stale data after changing measurement systems
         double max = GetDefaultMinMaxCarryInConfiguredUnit().Max;
         // Only the upper bound is clamped. A selection stop left over from another unit system
         // can exceed the converted maximum, while the start is left as it is.
         if (Carry.RangeSelectedStop > max)
         {
            Carry.RangeSelectedStop = max;
         }

         // Create a new filter that represents the current range selector 
         SearchFilterLaunchMonitor newFilter = new SearchFilterLaunchMonitor(
            _unitVMFactory,
            LaunchMonitorFilterType.Carry, 
            Carry.RangeSelectedStart,
            Carry.RangeSelectedStop);

         SearchFilterLaunchMonitor existingFilter;
         // If a carry filter is already recorded, the new one replaces it in the dictionary and is
         // swapped into the shared collection. Otherwise it is added as a new search filter.
         if (_activeSearchFilters.TryGetValue(LaunchMonitorFilterType.Carry, out existingFilter))
         {
            _activeSearchFilters[LaunchMonitorFilterType.Carry] = newFilter;
            UpdateSearchFilter(LaunchMonitorFilterType.Carry, newFilter);
         }
         else
         {
            _activeSearchFilters[LaunchMonitorFilterType.Carry] = newFilter;
            _searchFiltersVM.AddSearchFilter(newFilter);
         }
      }

      /// <inheritdoc/>
      public void UpdateSearchFilter(LaunchMonitorFilterType type, SearchFilterLaunchMonitor newFilter)
      {
         // Search for optional existing filter
         SearchFilterLaunchMonitor existingFilter = _searchFiltersVM.SearchFilters.Items.OfType<SearchFilterLaunchMonitor>().FirstOrDefault(f => f.Type == type);
         // The match is made by type against the shared collection rather than the dictionary.
         // When no filter of that type is present, nothing in the collection changes, although the
         // caller has already updated its dictionary entry.
         if (existingFilter == null)
         {
            return;
         }

         // When the existing filter equals the new one, the edit is skipped, so no remove and add
         // changes are published.
         if (existingFilter.Equals(newFilter))
         {
            return;
         }

         // Removal and addition happen inside one Edit call, so subscribers receive them together
         // as a single batch.
         _searchFiltersVM.Edit(l =>
         {
            l.Remove(existingFilter);
            l.Add(newFilter);
         });
      }

      /// <inheritdoc/>
      public void UpdateSpinRateFilter()
      {
         // Reset the filter if the selection is out-of-bounds of the system limits
         if (SpinRate.RangeSelectedStop > MaxSpinRateRpm)
         {
            // The spin rate stop is clamped to the fixed 20000 rpm limit before the filter is
            // built from the selection.
            SpinRate.RangeSelectedStop = MaxSpinRateRpm;
         }

         // Create a new filter that represents the current range selector 
         SearchFilterLaunchMonitor newFilter = new SearchFilterLaunchMonitor(_unitVMFactory, LaunchMonitorFilterType.SpinRate, SpinRate.RangeSelectedStart, SpinRate.RangeSelectedStop);

         SearchFilterLaunchMonitor existingFilter;
         // The add-or-replace decision follows the same rule as the carry filter, keyed by
         // SpinRate.
         if (_activeSearchFilters.TryGetValue(LaunchMonitorFilterType.SpinRate, out existingFilter))
         {
            _activeSearchFilters[LaunchMonitorFilterType.SpinRate] = newFilter;
            UpdateSearchFilter(LaunchMonitorFilterType.SpinRate, newFilter);
         }
         else
         {
            _activeSearchFilters[LaunchMonitorFilterType.SpinRate] = newFilter;
            _searchFiltersVM.AddSearchFilter(newFilter);
         }
      }

      /// <inheritdoc/>
      public void UpdateSmashFactorFilter()
      {
         // Reset the filter if the selection is out-of-bounds of the system limits
         if (SmashFactor.RangeSelectedStop > MaxSmashFactor)
         {
            // The smash factor stop is clamped to the fixed 1.5 limit, for example turning a
            // selection of 1.7 into 1.5.
            SmashFactor.RangeSelectedStop = MaxSmashFactor;
         }

         // Create a new filter that represents the current range selector 
         SearchFilterLaunchMonitor newFilter = new SearchFilterLaunchMonitor(_unitVMFactory, LaunchMonitorFilterType.SmashFactor, SmashFactor.RangeSelectedStart, SmashFactor.RangeSelectedStop);

         SearchFilterLaunchMonitor existingFilter;
         // The add-or-replace decision follows the same rule as the carry filter, keyed by
         // SmashFactor.
         if (_activeSearchFilters.TryGetValue(LaunchMonitorFilterType.SmashFactor, out existingFilter))
         {
            _activeSearchFilters[LaunchMonitorFilterType.SmashFactor] = newFilter;
            UpdateSearchFilter(LaunchMonitorFilterType.SmashFactor, newFilter);
         }
         else
         {
            _activeSearchFilters[LaunchMonitorFilterType.SmashFactor] = newFilter;
            _searchFiltersVM.AddSearchFilter(newFilter);
         }
      }

      /// <summary>
      /// Returns the default min and max values for the carry filter in a configured unit.
      /// </summary>
      /// <returns>A <see cref="MinMaxValue{T}"></see> for the carry filter in the configured unit.</returns>
      private MinMaxValue<double> GetDefaultMinMaxCarryInConfiguredUnit()
      {
         // Both bounds are converted on every call, so the result follows whatever distance unit
         // is configured at that moment.
         double min = _unitVMFactory.Length.GetLaunchMonitorDistanceUnitValue(MinCarry, "Min Carry", null).ValueInUnit;
         double max = _unitVMFactory.Length.GetLaunchMonitorDistanceUnitValue(MaxCarry, "Max Carry", null).ValueInUnit;
         return new MinMaxValue<double>(min, max);
      }

      /// <inheritdoc/>
      public void ResetCarryToDefault()
      {
         // The carry selection is reset to the full converted span, and UpdateCarryFilter then
         // records it and adds or replaces the filter in the shared collection.
         MinMaxValue<double> minMax = GetDefaultMinMaxCarryInConfiguredUnit();
         Carry.RangeSelectedStart = minMax.Min;
         Carry.RangeSelectedStop = minMax.Max;

         UpdateCarryFilter();
      }

      /// <inheritdoc/>
      public void ResetSmashFactorToDefault()
      {
         // The smash factor selection is reset to the fixed 0 to 1.5 span, and
         // UpdateSmashFactorFilter then publishes it.
         SmashFactor.RangeSelectedStart = MinSmashFactor;
         SmashFactor.RangeSelectedStop = MaxSmashFactor;

         UpdateSmashFactorFilter();
      }

      /// <inheritdoc/>
      public void ResetSpinRateToDefault()
      {
         // The spin rate selection is reset to the fixed 0 to 20000 span, and UpdateSpinRateFilter
         // then publishes it.
         SpinRate.RangeSelectedStart = MinSpinRateRpm;
         SpinRate.RangeSelectedStop = MaxSpinRateRpm;

         UpdateSpinRateFilter();
      }

      /// <summary>
      /// When the work session ends, reset initial states.
      /// </summary>
      private void WorkspaceWorkSessionEndedEvent()
      {
         // The end of a work session rebuilds only the dictionary entries. The shared collection
         // changes only on the next Active change or Update call.
         SetInitialStates();
      }

      /// <summary>
      /// Sets searchFilter initial states.
      /// </summary>
      private void SetInitialStates()
      {
         // Each filter is built from the selector's current selection, not from the default
         // bounds, so a narrowed range carries over into the rebuilt entries.
         SearchFilterLaunchMonitor carry = new SearchFilterLaunchMonitor(_unitVMFactory,  LaunchMonitorFilterType.Carry, Carry.RangeSelectedStart, Carry.RangeSelectedStop);
         SearchFilterLaunchMonitor smashFactor = new SearchFilterLaunchMonitor(_unitVMFactory,  LaunchMonitorFilterType.SmashFactor, SmashFactor.RangeSelectedStart, SmashFactor.RangeSelectedStop);
         SearchFilterLaunchMonitor spinRate = new SearchFilterLaunchMonitor(_unitVMFactory,  LaunchMonitorFilterType.SpinRate, SpinRate.RangeSelectedStart, SpinRate.RangeSelectedStop);

         _activeSearchFilters[LaunchMonitorFilterType.Carry] = carry;
         _activeSearchFilters[LaunchMonitorFilterType.SmashFactor] = smashFactor;
         _activeSearchFilters[LaunchMonitorFilterType.SpinRate] = spinRate;
      }
      #endregion
   }
}

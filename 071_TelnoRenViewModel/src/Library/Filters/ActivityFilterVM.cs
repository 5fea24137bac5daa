using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using ReactiveUI;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Library.Filters;

namespace TelnoRen.ViewModel.Library.Filters
{
   /// <summary>
   /// The view model for activities.
   /// </summary>
   /// <remarks>
   /// The understanding conveyed in this class is the following: <br/>
   /// - This view model represents a single filter by activity. <br/>
   /// - The filter can be made active or inactive. <br/>
   /// - Only one activity can be selected at a time and it is the only active filter. <br/>
   /// - The active state of the filter, not the selection, determines the status of the filter. <br/>
   /// - The user can switch active filters by activity back to one of the other filters such as exercise or focus area. <br/>
   /// - Decoupling the active state from the selection allows for this behavior. <br/>
   /// </remarks>
   public sealed class ActivityFilterVM : ReactiveObject, IActivityFilterVM, IDisposable
   {
      private readonly ISearchFiltersVM _searchFiltersVM;
      private readonly ReadOnlyObservableCollection<IActivityDescriptionVM> _filteredActivities;
      private IActivityDescriptionVM _selectedActivity;
      private string _searchText = string.Empty;
      private ISearchFilter _activeFilter;
      private readonly DisposableGroup _cds = new DisposableGroup();
      private bool _active;
      /// <summary>
      /// Indexed by the activity enum's integer value, so every listed activity's enum value must
      /// be below the catalogue count. Entries for activities not listed stay 0.
      /// </summary>
      private readonly int[] _activityToSortingIndex = new int[ActivityDescription.Activities.Count];

      /// <summary>
      /// Initializes a new instance of the <see cref="ActivityFilterVM"/> class.
      /// </summary>
      /// <param name="searchFiltersVM">
      /// The collection of search filters.
      /// </param>
      /// <param name="sportActivityModel">
      /// The sport/activity model for the program. Exposes the active filter for the program.
      /// </param>
      /// <param name="activityFlagsModel">
      /// Determines whether an activity is flagged for activation or removal.
      /// </param>
      /// <param name="licenseService">
      /// The license service that answers questions about which activities are flagged and must be hidden.
      /// </param>
      public ActivityFilterVM(ISearchFiltersVM searchFiltersVM,
                              ISportActivityModel sportActivityModel, IActivityFlagsModel activityFlagsModel, ILicenseService licenseService)
      {
         _searchFiltersVM = searchFiltersVM;
         Activities = ActivityFilterVM.GetSortedActivities(activityFlagsModel, licenseService);

         // Initialize to the first activity in the list.
         _selectedActivity = Activities.FirstOrDefault();

         // Build the activity to sorting index array.
         for (int i = 0; i < Activities.Count; i++)
         {
            // Records each activity's position in the description-ordered list, so the comparer
            // below keeps that alphabetical order after filtering.
            _activityToSortingIndex[(int)Activities[i].Activity] = i;
         }

         // Sync signal from the sport activity model to the filter.
         sportActivityModel.Activity.Subscribe(OnProductModelActivityChanged).AddTo(_cds);

         // Setup where the filtered, sorted collection comes from.
         var files = new SourceCache<IActivityDescriptionVM, ActivityEnum>(sd => sd.Activity).AddTo(_cds);

         // The cache is keyed by activity, so a repeated activity replaces the earlier entry
         // instead of appearing twice.
         files.Edit(editable => { editable.AddOrUpdate(Activities); });

         // Observable.Return emits one predicate only. It reads SearchText on every evaluation, so
         // the refilter signal below re-runs it with the current text and no new predicate is
         // needed. Empty text matches every description.
         IObservable<Func<IActivityDescriptionVM, bool>> function = Observable.Return<Func<IActivityDescriptionVM, bool>>
         (
            activityDescription => activityDescription.Description.Contains(SearchText, System.StringComparison.CurrentCultureIgnoreCase)
         );

         // Setup where the re-filter signal comes from.
         IObservable<System.Reactive.Unit> refilter = this
            .WhenValueChanged(vm => vm.SearchText)
            .Select(_ => System.Reactive.Unit.Default);

         //Custom comparer that can sort my activities.
         IComparer<IActivityDescriptionVM> customComparer = Comparer<IActivityDescriptionVM>.Create((a, b) =>
            _activityToSortingIndex[(int)a.Activity] - _activityToSortingIndex[(int)b.Activity]
         );

         // Filtering runs first, then sorting and binding. UpdateSelectedActivity runs after the
         // bound collection has changed, so its Contains check sees the filtered list.
         files.
            Connect().
            Filter(function, refilter).
            SortAndBind(out _filteredActivities, customComparer).
            Do(UpdateSelectedActivity).
            DisposeMany().
            Subscribe().
            AddTo(_cds);

         // Produces a stream for when the selected activity changes.
         SelectedActivityStream = this.WhenValueChanged(vm => vm.SelectedActivity);
      }

      /// <inheritdoc/>
      public IObservable<IActivityDescriptionVM> SelectedActivityStream { get; }

      /// <summary>
      /// Gets or sets a value indicating whether this filter is active.
      /// </summary>
      public bool Active
      {
         get => _active;
         set
         {
            // Set and Reset run even when the value has not changed. Set removes the previous
            // filter first, so setting true twice leaves only one activity filter in place.
            this.RaiseAndSetIfChanged(ref _active, value);

            if (_active)
            {
               Set();
            }
            else
            {
               Reset();
            }
         }
      }

      /// <summary>
      /// Gets or sets the selected activity.
      /// </summary>
      public IActivityDescriptionVM SelectedActivity
      {
         get => _selectedActivity;
         set
         {
            // SelectedActivityIndex depends on the selection, so its change is raised by hand for
            // bindings. While active, the search filter is rebuilt for the new activity.
            this.RaiseAndSetIfChanged(ref _selectedActivity, value);
            this.RaisePropertyChanged(nameof(SelectedActivityIndex));

            if (Active)
            {
               Set();
            }
         }
      }

      /// <summary>
      /// Gets or sets the index of the selected activity.
      /// </summary>
      /// <remarks>
      /// This indire way of setting the selected activity is necessary in DevExpress because of how the
      /// bindings work.
      /// </remarks>
      public int SelectedActivityIndex
      {
            // Returns -1 when the selection is null or hidden by the search text.
            get => FilteredActivities.IndexOf(SelectedActivity);
            set
            {
               // A negative index, which bindings send when nothing is selected, leaves the
               // selection unchanged. An index past the end of the list throws.
               if (value >= 0)
               {
                  SelectedActivity = FilteredActivities[value];
               }
            }
      }

      /// <summary>
      /// Gets the filtered activities.
      /// Reference: EXRCS-4120.
      /// </summary>
      public ReadOnlyObservableCollection<IActivityDescriptionVM> FilteredActivities => _filteredActivities;

      /// <summary>
      /// Gets or sets the search text.
      /// </summary>
      public string SearchText
      {
         get => _searchText;
         set => this.RaiseAndSetIfChanged(ref _searchText, value);
      }

      /// <summary>
      /// Gets the activities available for filtering motions.
      /// </summary>
      private List<IActivityDescriptionVM> Activities { get; }

      /// <summary>
      /// Get the sorted list of the available activities.
      /// </summary>
      /// <returns>
      /// Reference: EXRCS-4077.
      /// </returns>
      private static List<IActivityDescriptionVM> GetSortedActivities(IActivityFlagsModel activityFlagsModel,
                                                                      ILicenseService licenseService)
      {
         MotionCatalystLicense license = licenseService.LicenseInformation;
         // Only assessment-related, listable activities that are not sport-related and that pass
         // the licence and feature-flag check are kept. The result is ordered by description, and
         // that order becomes the sorting index.
         return ActivityDescription.Activities.
                  Select(c => new ActivityDescriptionVM(c.Value)).
                  Where(w => w.AssessmentRelated && w.IsListable && !w.SportRelatedActivity).
                  Where(a => activityFlagsModel.CheckActivityFeatureFlag(license, a.Activity)).
                  OrderBy(v => v.Description).
                  ToList<IActivityDescriptionVM>(); // / WhenAny guarantees objects are reference types.
      }

      /// <summary>
      /// Update the selected activity to reflect the newly selected activity from the sport activity model.
      /// </summary>
      /// <param name="activityEnum">
      /// The newly selected activity.
      /// </param>
      private void OnProductModelActivityChanged(ActivityEnum activityEnum)
      {
         // Raise the changed event for binding consumption and so that we can filter by the new value
         SelectedActivity = Activities.FirstOrDefault(s => s.Activity == activityEnum);
      }

      /// <summary>
      /// Set the activity filter to the selected activity.
      /// </summary>
      private void Set()
      {
         // Reset to clean state.
         Reset();

         // Add the filter.
         _activeFilter = new SearchFilterActivity(SelectedActivity?.Activity);
         // The filter is added even when no activity is selected. It then carries a null activity.
         _searchFiltersVM.AddSearchFilter(_activeFilter);
      }

      /// <summary>
      /// Reset the filter.
      /// </summary>
      private void Reset()
      {
         // Reset to clean state.
         if (_activeFilter == null)
         {
            // Nothing was added, so there is nothing to remove.
            return;
         }

         // The instance that was added is removed, so the reference must be kept until this point.
         _searchFiltersVM.RemoveSearchFilter(_activeFilter);
         _activeFilter = null;
      }

      /// <summary>
      /// Update the selected activity to reflect the filtered collection.
      /// </summary>
      /// <param name="notUsed">
      /// Not used.
      /// </param>
      private void UpdateSelectedActivity(IChangeSet<IActivityDescriptionVM, ActivityEnum> notUsed)
      {
         // With nothing selected there is no index to refresh.
         if (SelectedActivity == null)
         {
            return;
         }

         // Coalesce the view into the current selection if possible.
         if (!FilteredActivities.Contains(SelectedActivity))
         {
            return;
         }

         // FilteredActivities has been reordered or filtered, so the selection's index may have
         // moved even though the selection itself did not.
         this.RaisePropertyChanged(nameof(SelectedActivityIndex));
      }

      /// <inheritdoc/>
      public void Dispose()
      {
         // Disposes the activity-model subscription, the cache and the pipeline together.
         _cds?.Dispose();
      }
   }
}

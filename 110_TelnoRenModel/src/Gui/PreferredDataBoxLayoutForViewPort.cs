/*
 * Produces an observable of the data-box list for one slot of one viewport.
 * GetDataboxLayoutForSlot derives a data-box mode and a list of default types from system state.
 * It also reads the analysis view mode and the saved custom layout from the GUI settings. It then
 * combines the latest value of all four, so nothing is emitted until each source has produced a
 * value. On every change, the saved entries are filtered to this viewport, mode, view mode and
 * slot, merged with defaults across all of the viewport's slots, and the requested slot's list is
 * returned.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Gui;
using TelnoRen.Utilities;
using System.Reactive.Linq;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.Model.Gui;

public sealed class PreferredDataBoxLayoutForViewPort : IPreferredDataBoxLayoutForViewPort
{
   private readonly ViewPort _viewport;
   private readonly ISystemStateModel _systemStateModel;
   private readonly IAnalysisViewModeModel _analysisViewModeModel;
   private readonly ISettingsModel _settingsModel;
   private readonly IMetricRegistryModel _metricRegistryModel;

   public PreferredDataBoxLayoutForViewPort(
      ViewPort viewport,
      ISystemStateModel systemStateModel,
      IAnalysisViewModeModel analysisViewModeModel,
      ISettingsModel settingsModel,
      IMetricRegistryModel metricRegistryModel)
   {
      _viewport = viewport;
      _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
      _analysisViewModeModel = analysisViewModeModel ?? throw new ArgumentNullException(nameof(analysisViewModeModel));
      _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
      _metricRegistryModel = metricRegistryModel ?? throw new ArgumentNullException(nameof(metricRegistryModel));
   }

   /// <summary>
   /// Unrecognised states fall back to Replay, consistent with the empty default list chosen for
   /// them in GetDataboxLayoutForSlot.
   /// </summary>
   public static DataBoxMode GetDataBoxMode(SystemStateEnum systemState)
   {
      return systemState switch
      {
         SystemStateEnum.Replay => DataBoxMode.Replay,
         SystemStateEnum.Live => DataBoxMode.Live,
         SystemStateEnum.Pinned => DataBoxMode.Pinned,
         _ => DataBoxMode.Replay
      };
   }

   /// <summary>
   /// Builds a list for every slot index from 0 to count-1. A slot with no saved entry takes the
   /// next unused default type, or Empty once the defaults run out. For example, with defaults [A,
   /// B, C], a saved B at slot 1 and a count of 3, the result is slot 0 = [A], slot 1 = [B, Empty]
   /// and slot 2 = [C].
   /// </summary>
   private Dictionary<int, List<DataBoxTypeAndPreferences>> GetDataBoxesPreferredOrDefaultList(
      int databoxCountForViewPort,
      List<DataBoxLayoutEntry> preferredDataBoxes,
      IReadOnlyList<DataBoxType> defaultDataBoxes)
   {
      // Except also removes repeated defaults, so each default type is handed out at most once.
      var defaultDataBoxTypes =
         defaultDataBoxes.Except(preferredDataBoxes.Select(x => x.DataBoxType))
            .ToList(); // types that are not yet available are filled with defaults

      // convert to queue
      var defaultDataBoxTypesStack = new Queue<DataBoxType>(defaultDataBoxTypes.ToList());


      var resultMapBoxEntries = new Dictionary<int, List<DataBoxTypeAndPreferences>>();
      for (var i = 0; i < databoxCountForViewPort; i++) // we need to fill all slots
      {
         var databoxGroup = new List<DataBoxTypeAndPreferences>();

         resultMapBoxEntries[i] = databoxGroup;

         // If several saved entries share an index, only the first is used.
         var preferredDataBox = preferredDataBoxes.FirstOrDefault(x => x.DataBoxIndex == i);

         if (preferredDataBox == null)
         {
            var dataBoxType = defaultDataBoxTypesStack.Count > 0
               ? defaultDataBoxTypesStack.Dequeue()
               : DataBoxType.Empty;
            databoxGroup.Add(new DataBoxTypeAndPreferences(dataBoxType, null));


            continue;
         }

         var preferences = preferredDataBox.Preferences;

         // Enum.Parse throws when an activity name, compared case-insensitively, is not an
         // ActivityEnum member. Metrics unknown to the registry are dropped. Missing preferences
         // or metrics leave selectedMetrics null.
         var selectedMetrics = preferences?.SelectedMetrics?.Select(s => new AnalysisEntryMetrics(
            Enum.Parse<ActivityEnum>(s.Activity, true),
            ValidatePreferredMetrics(s.Metrics)
               .ToList())).ToList();

         // A null or unparseable layout string yields null instead of throwing.
         CardsLayoutEnum? selectedMetricsCardsLayout =
            Enum.TryParse<CardsLayoutEnum>(preferredDataBox.Preferences?.SelectedMetricsCardsLayout, out var cardsLayout)
               ? cardsLayout
               : null;


         var selectedFilters = preferredDataBox.Preferences?.SelectedFilters;

         databoxGroup.Add(new DataBoxTypeAndPreferences(
            preferredDataBox.DataBoxType,
            preferredDataBox.Preferences?.SelectedSubView,
            selectedMetricsCardsLayout,
            selectedMetrics,
            selectedFilters));

         // At this point the group holds only the saved entry, so hasEmpty is true only when the
         // saved type is itself Empty.
         var hasEmpty = databoxGroup.Select(v => v.DataBoxType).Contains(DataBoxType.Empty);
         if (!hasEmpty)
         {
            // if none are empty, add an empty type
            databoxGroup.Add(new DataBoxTypeAndPreferences(DataBoxType.Empty, null));
         }
      }

      return resultMapBoxEntries;
   }

   private IEnumerable<string> ValidatePreferredMetrics(List<string> metrics)
   {
      // Evaluated lazily, so the registry lookups run when ToList is called on the result in the
      // caller.
      return metrics.Where(metric => _metricRegistryModel.GetDefinition(metric) is not null);
   }


   public IObservable<DataBoxPrefsForSlot> GetDataboxLayoutForSlot(int dataBoxSlotIndex)
   {
      // Repeated identical states are suppressed, so downstream mode and default lists recompute
      // only on real transitions.
      var systemStateObs = _systemStateModel.SystemStateObservable.DistinctUntilChanged();

      var dataBoxModeObs = systemStateObs.Select(GetDataBoxMode).DistinctUntilChanged();

      var viewModeObs = _analysisViewModeModel.AnalysisViewMode.DistinctUntilChanged();

      // Replay has no defaults, so its unsaved slots show Empty; any other state is treated like
      // Replay, matching GetDataBoxMode.
      var defaultDataBoxesObs = systemStateObs.Select(v => v switch
      {
         SystemStateEnum.Replay => Array.Empty<DataBoxType>(),
         SystemStateEnum.Pinned => DefaultDataBoxLists.ForPlaybackState,
         SystemStateEnum.Live => DefaultDataBoxLists.ForLiveState,
         _ => Array.Empty<DataBoxType>()
      }).DistinctUntilChanged(new EnumerableSequenceEqualsComparer<IReadOnlyList<DataBoxType>, DataBoxType>());


      var settingsDataBoxLayoutListObs =
         _settingsModel.Gui
            .GetReactiveProperty(x => x.Layout.CustomDataBoxLayout);


      return GetDataboxLayoutForSlotInternal(
         _viewport,
         dataBoxSlotIndex,
         settingsDataBoxLayoutListObs,
         defaultDataBoxesObs,
         dataBoxModeObs,
         viewModeObs);
   }

   private IObservable<DataBoxPrefsForSlot> GetDataboxLayoutForSlotInternal(
      ViewPort viewPort,
      int dataBoxSlotIndex,
      IObservable<IReadOnlyList<DataBoxLayoutEntry>> settingsDataBoxLayoutListObs,
      IObservable<IReadOnlyList<DataBoxType>> defaultDataBoxesObs,
      IObservable<DataBoxMode> dataBoxModeObs,
      IObservable<ViewMode> viewModeObs)
   {
      // The slot count is fixed when this method is called and does not follow later emissions.
      var dataBoxCountForViewPort = DataBoxSlots.GetDataBoxesCountForViewPort(viewPort);
      return defaultDataBoxesObs
         .CombineLatest(
            dataBoxModeObs,
            viewModeObs,
            settingsDataBoxLayoutListObs,
            (defaultDataBoxes,
               dataBoxMode,
               viewMode,
               settingsDataBoxLayout) =>
            {
               // Only entries for the requested slot pass this filter, so every other slot in the
               // computed map is filled from defaults alone. Defaults matching the saved type are
               // still excluded from those slots.
               var preferredDataBoxesForViewPortMap =
                  settingsDataBoxLayout
                     .Where(dataBox =>
                        dataBox.DataBoxMode == dataBoxMode &&
                        dataBox.ViewportIndex == (int)viewPort &&
                        dataBox.ViewMode == viewMode &&
                        dataBox.DataBoxIndex == dataBoxSlotIndex
                     ).ToList();

               var preferredDataBoxesMapForViewPort = GetDataBoxesPreferredOrDefaultList(
                  dataBoxCountForViewPort,
                  preferredDataBoxesForViewPortMap,
                  defaultDataBoxes);

               // The map's keys run only from 0 to the slot count minus 1, so an out-of-range
               // dataBoxSlotIndex throws KeyNotFoundException inside the projection and faults the
               // observable.
               var dataBoxesForSlot = preferredDataBoxesMapForViewPort[dataBoxSlotIndex];

               return new DataBoxPrefsForSlot(
                  dataBoxSlotIndex,
                  dataBoxesForSlot);
            });
   }
}

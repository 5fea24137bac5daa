/*
 * Builds the playback stance-details view model by handing its base class two streams derived from
 * the timeline position and the centre-of-pressure view. GetForTime pairs the standing flag with
 * the pressure distribution. ResultSelector reduces that pair to a nullable sorted list. Selector
 * then picks a sample for each timeline position. The phase-stance stream combines the same view
 * and timeline with the phase results and the display-mode setting. Dispose releases the local
 * group before the base, guarded by a flag.
 */
#region

using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;
#endregion

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

public sealed class StanceDetailsPlaybackVM: StanceDetailsBaseVM, IStanceDetailsVM
{
   public StanceDetailsPlaybackVM(IAnalysisEntryPressureAndStancePlayback analysis, 
                                  UnitValueVMFactory unitValueVMFactory,
                                  IObservable<TimeLineState> stateObs, 
                                  IObservable<Optional<ICenterOfPressureView>> copViewObs,
                                  IObservable<Angle> viewRotation,
                                  GuiSettings guiSettings,
                                  ISchedulers schedulers) : base(unitValueVMFactory, 
                                                                 GetForTime(stateObs, copViewObs),
                                                                 Observable.CombineLatest(copViewObs, 
                                                                                          analysis.PhaseStanceResults, 
                                                                                          stateObs,
                                                                                          guiSettings.GetReactiveProperty( v => v.PressureAndStanceStanceDetailsDisplayMode),
                                                                                          (copView, phaseStanceResults, state, stanceDetailsDisplayMode) =>
                                                                                             PhaseStanceVM.GetCurrentPhaseStancePlayback(copView, stanceDetailsDisplayMode, phaseStanceResults, state)), 
                                                                 viewRotation,
                                                                 guiSettings, 
                                                                 schedulers)
   {
      ArgumentNullException.ThrowIfNull(stateObs, nameof(stateObs));
      ArgumentNullException.ThrowIfNull(copViewObs, nameof(copViewObs));
      ArgumentNullException.ThrowIfNull(analysis, nameof(analysis));
   }

   public override void Dispose()
   {
      if (_isDisposed)
         return;
      // The finally block runs even if the group throws, so the base is still disposed and repeat
      // calls return early.
      try
      {
         _cd.Dispose();
      }
      finally
      {
         base.Dispose();
         _isDisposed = true;
      }
   }

   private bool _isDisposed;

   private readonly DisposableGroup _cd = new();

   /// <summary>
   /// An empty distribution becomes an empty Optional, which ResultSelector turns into null, so
   /// Selector never searches an empty key list.
   /// </summary>
   private static Optional<SortedList<long, CopDistributionSample>> GetEfficientLookup(ICenterOfPressureView centerOfPressureView)
   {
      return centerOfPressureView.Distribution.IsEmpty()
         ? new Optional<SortedList<long, CopDistributionSample>>()
         : centerOfPressureView.Distribution;
   }

   private static IObservable<Optional<CopDistributionSample>> GetForTime(IObservable<TimeLineState> stateObs, IObservable<Optional<ICenterOfPressureView>> copViewObs)
   {
      // DistinctUntilChanged drops repeated standing flags. Every new timeline tick reruns
      // Selector against the latest list. Nothing is emitted until both copViewObs and stateObs
      // have produced a value.
      var result = Observable.CombineLatest(copViewObs.SelectOpt(v => v.IsPersonStandingOnTop).DistinctUntilChanged(), 
                                            copViewObs.SelectOpt(GetEfficientLookup), 
                                            ResultSelector)
                             .CombineLatest(stateObs.Select(v => v.Pos.Ticks), 
                                            Selector);
      return result;
   }

   private static Optional<CopDistributionSample> Selector(SortedList<long, CopDistributionSample>? distribution, long pos)
   {
      // A null list means no usable distribution, so the sample is an empty Optional.
      if (distribution is null)
         return default;
      // The key returned by the search indexes the list directly, so the result depends on that
      // key being present.
      var nearest = BinarySearchUtils.BinarySearchNearest(distribution.Keys, pos);
      return distribution[nearest];
   }

   /// <summary>
   /// Returns null when either input is empty, when the list is default, or when the flag is false.
   /// For example, standing false with a full list gives null, so Selector emits no sample.
   /// </summary>
   private static SortedList<long, CopDistributionSample>? ResultSelector(Optional<bool> isPersonStandingOpt, Optional<SortedList<long, CopDistributionSample>> distributionOpt)
   {
      if (!isPersonStandingOpt.HasValue)
         return null;
      if (!distributionOpt.HasValue)
         return null;
      if (distributionOpt.Value.IsDefault() || !isPersonStandingOpt.Value)
         return null;
      return distributionOpt.Value;
   }
}

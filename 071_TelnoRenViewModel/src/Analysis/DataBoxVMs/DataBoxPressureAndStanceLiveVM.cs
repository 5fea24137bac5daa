/*
 * Builds the live pressure-and-stance data box by filling LayoutEntriesSource with overlay view
 * models and tying some of them to GUI settings. The constructor adds, in order, plate overlays,
 * then a pressure map and plate outlines when a pressure pad view exists, then phase stance, the
 * centre-of-pressure traces chosen by the settings, and finally the COP dots. Two setting
 * subscriptions add or remove the foot traces and the combined trace at runtime. The popup path
 * options write those same settings back through UpdateAndSaveIfNeeded, which closes the loop.
 * Dispose stops the subscriptions first and then releases every trace, entry and the stance
 * details.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Geometry;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Windows;
using UnitsNet;

#nullable enable

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
    /// <summary>
    /// Live pressure and stance data box.
    /// </summary>
    internal sealed class DataBoxPressureAndStanceLiveVM : DataBoxPressureAndStanceBaseVM
    {
        /// <summary>
        /// Guards against a repeated Dispose; it is set only in the finally block, after base
        /// disposal has run.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Created and owned here; it is not a layout entry, so Dispose releases it on its own.
        /// </summary>
        private readonly StanceDetailsLiveVM                _stanceDetails;
        /// <summary>
        /// Holds the setting and SelectedSubView subscriptions, whose handlers change
        /// LayoutEntriesSource or the orientation option.
        /// </summary>
        private readonly DisposableGroup              _subs = new DisposableGroup();
        /// <summary>
        /// Keeps all three traces whether or not they are in LayoutEntriesSource, so a trace hidden
        /// by a setting can still be disposed.
        /// </summary>
        private readonly CenterOfPressureTraceLiveVM[]  _copTraces;

        /// <summary>
        /// analysisEntry is cast to the base entry type for the base constructor.
        /// sensorPlateLayoutSettingsLive defaults to null and is only stored for the
        /// SensorPlateLayoutSettings property.
        /// </summary>
        public DataBoxPressureAndStanceLiveVM(
            Ref<IAnalysisEntryPressureAndStanceLive>   analysisEntry,
            GuiSettings                                     guiSettings,
            UnitValueVMFactory                              unitValueVMFactory,
            IObservable<DataBoxLayout>                      layoutObs,
            IObservable<CameraAngleEnum>                    videoViewCameraAngleObs,
            ISchedulers                                     schedulers,
            ISensorPlateLayoutSettingsLiveVM                sensorPlateLayoutSettingsLive = null) : base(analysisEntry.Cast<IAnalysisEntryPressureAndStanceBase>(), layoutObs, videoViewCameraAngleObs, schedulers)
        {
            // unitValueVMFactory is the only argument this constructor null-checks explicitly.
            ArgumentNullException.ThrowIfNull(unitValueVMFactory);
            
            IsReady = true;
            SensorPlateLayoutSettings = sensorPlateLayoutSettingsLive;
            // Gets a shared reference to the entry and a stream of Rotation turned into an Angle,
            // so later rotation changes reach the stance details; for example, a Rotation of 90
            // becomes Angle.FromDegrees(90).
            _stanceDetails  = new StanceDetailsLiveVM(analysisEntry.Share(), unitValueVMFactory, this.WhenAnyValue(vm => vm.Rotation).Select(v => Angle.FromDegrees(v)), guiSettings, schedulers);

            // Adds one PlateOverlayVM for each rectangle returned with the flag set to true; the
            // outline loop below asks for the same rectangles with the flag set to false.
            foreach (var rect in analysisEntry.Value.ActiveLayout.GetRectsGlobalAllDevices(analysisEntry.Value.SensorPlateVersion, true))
            {
                var plateOverlay = new PlateOverlayVM(rect, 10);
                LayoutEntriesSource.Add(plateOverlay);
            }
            
            // The pressure map and plate outlines are created only when the entry has a
            // PressurePadView; otherwise neither is added.
            if (analysisEntry.Value.PressurePadView != null)
            {
                // Observable.Return gives the map a single fresh TimeLineState and then completes.
                var pressureMapVM = new PressureMapLiveVM(guiSettings, Observable.Return(new TimeLineState()), analysisEntry.Value.PressurePadView, schedulers, 20);
                LayoutEntriesSource.Add(pressureMapVM);

                foreach (var rect in analysisEntry.Value.ActiveLayout.GetRectsGlobalAllDevices(analysisEntry.Value.SensorPlateVersion, false))
                {
                    var plateOutline = new PlateOutlineVM(rect, 30);
                    LayoutEntriesSource.Add(plateOutline);
                }
            }

            // Phase stance is always added, whatever the pad and path settings are.
            var phaseStanceVM = new PhaseStanceVM(analysisEntry.Value, guiSettings, schedulers, 40);
            LayoutEntriesSource.Add(phaseStanceVM);

            // All three traces are built up front, even when hidden, so the subscriptions below
            // can add the same instances later without building new ones.
            var leftFootTrace = new CenterOfPressureTraceLiveVM(guiSettings, analysisEntry.Value, CopTraceTypeEnum.LeftFoot, 50);
            var rightFootTrace = new CenterOfPressureTraceLiveVM(guiSettings, analysisEntry.Value, CopTraceTypeEnum.RightFoot, 60);
            var centerTrace = new CenterOfPressureTraceLiveVM(guiSettings, analysisEntry.Value, CopTraceTypeEnum.Center, 70);
            _copTraces = [leftFootTrace, rightFootTrace, centerTrace];
            
            // Sets the initial membership from the current setting values. If the subscriptions
            // below deliver the current value when they subscribe, their Contains and Any checks
            // stop a second add.
            if (guiSettings.WeightShiftDataBox.ShowCombinedCopPath)
            {
                LayoutEntriesSource.Add(centerTrace);
            }

            if (guiSettings.WeightShiftDataBox.ShowIndividualFootCopPath)
            {
                LayoutEntriesSource.Add(leftFootTrace);
                LayoutEntriesSource.Add(rightFootTrace);
            }
            
            // True adds each foot trace only if it is missing, and checks each on its own so one
            // trace already present does not block the other. False removes both by reference.
            _subs.Add(guiSettings.GetReactiveProperty(s => s.WeightShiftDataBox.ShowIndividualFootCopPath).Subscribe(showIndividualPaths =>
                                                                                                                                 {
                                                                                                                                     if (showIndividualPaths)
                                                                                                                                     {
                                                                                                                                         if (!LayoutEntriesSource.Items.Contains(leftFootTrace))
                                                                                                                                         {
                                                                                                                                             LayoutEntriesSource.Add(leftFootTrace);
                                                                                                                                         }

                                                                                                                                         if (!LayoutEntriesSource.Items.Contains(rightFootTrace))
                                                                                                                                         {
                                                                                                                                             LayoutEntriesSource.Add(rightFootTrace);
                                                                                                                                         }
                                                                                                                                     }
                                                                                                                                     else
                                                                                                                                     {
                                                                                                                                         LayoutEntriesSource.RemoveMany([leftFootTrace, rightFootTrace]);
                                                                                                                                     }
                                                                                                                                 }));
            
            // The combined trace is found by type and TraceType, not by reference, so on removal
            // every Center trace in the source is dropped. ToArray takes a snapshot before
            // RemoveMany changes the list being searched.
            _subs.Add(guiSettings.GetReactiveProperty(s => s.WeightShiftDataBox.ShowCombinedCopPath).Subscribe(showCombinedPath =>
                                                                                                               {
                                                                                                                   if (showCombinedPath)
                                                                                                                   {
                                                                                                                       if (!LayoutEntriesSource.Items.Any(item => item is CenterOfPressureTraceLiveVM trace && trace.TraceType == CopTraceTypeEnum.Center))
                                                                                                                       {
                                                                                                                           LayoutEntriesSource.Add(centerTrace);
                                                                                                                       }
                                                                                                                   }
                                                                                                                   else
                                                                                                                   {
                                                                                                                       LayoutEntriesSource.RemoveMany(LayoutEntriesSource.Items
                                                                                                                                                                         .OfType<CenterOfPressureTraceLiveVM>()
                                                                                                                                                                         .Where(trace => trace.TraceType == CopTraceTypeEnum.Center)
                                                                                                                                                                         .ToArray());
                                                                                                                   }
                                                                                                               }));
            

            // The COP dots are always added, after the traces.
            var copDotsLive = new CenterOfPressureDotsLiveVM(guiSettings, analysisEntry.Value, schedulers, 100);
            LayoutEntriesSource.Add(copDotsLive);
            
            // Marks this data box as having extra options, namely the popup groups built below.
            HasOptionsOther = true;
           
            // Choosing an option writes SelectedSubView. The choices are SubViews labelled by
            // Name, and the initial choice is the current SelectedSubView. Every SubViews item
            // must be a PerspectiveSubView, or Cast throws when the array is built.
            var orientationOptions = new DataBoxOptionObjectEnumVM<PerspectiveSubView>((value) =>
                  {
                      SelectedSubView = value;
                  }, 
                  SubViews.Cast<PerspectiveSubView>().ToArray(),
                  value => value.Name, 
                  "View perspective", 
                  (PerspectiveSubView)SelectedSubView);
            
            // Keeps the option in step when SelectedSubView changes elsewhere. The ObjectValue
            // comparison skips a value the option has just set itself, so the change is not
            // written back, and a null view is ignored.
            _subs.Add(this.WhenAnyValue(vm => vm.SelectedSubView).Cast<PerspectiveSubView>().Subscribe(selectedView =>
                                                                                                       {
                                                                                                           if (selectedView != null && orientationOptions.ObjectValue != selectedView)
                                                                                                           {
                                                                                                               orientationOptions.Value = selectedView.Name;
                                                                                                           }
                                                                                                       }));
            
            AddPopupOptionGroup("Orientation", [orientationOptions]);

            // Checking the option saves ShowCombinedCopPath. The subscription on that setting then
            // adds or removes the combined trace, and the selector reads the current state for the
            // check mark.
            var showCombinedOptionVM = new DataBoxOptionSettingsBoolVM<GuiSettings>(
                                                                                    (checkedValue) =>
                                                                                    {
                                                                                        guiSettings.UpdateAndSaveIfNeeded(v => v.WeightShiftDataBox.ShowCombinedCopPath, checkedValue);

                                                                                    },
                                                                                    guiSettings,
                                                                                    s => (s.WeightShiftDataBox.ShowCombinedCopPath),
                                                                                    "Show combined COP path");

            // Same round trip for ShowIndividualFootCopPath, which drives the foot-trace
            // subscription above.
            var showIndividualOptionVM = new DataBoxOptionSettingsBoolVM<GuiSettings>(
                                                                                      (checkedValue) =>
                                                                                      {
                                                                                          guiSettings.UpdateAndSaveIfNeeded(v => v.WeightShiftDataBox.ShowIndividualFootCopPath, checkedValue);

                                                                                      },
                                                                                      guiSettings,
                                                                                      s => (s.WeightShiftDataBox.ShowIndividualFootCopPath),
                                                                                      "Show individual foot COP paths");
            
            // Both path toggles appear under one popup group, separate from the orientation group.
            AddPopupOptionGroup("Paths", [showCombinedOptionVM, showIndividualOptionVM]);
        }

        /// <summary>
        /// Exposes the instance built in the constructor; it is never null here, even though the
        /// type allows null.
        /// </summary>
        public override IStanceDetailsVM? StanceDetails => _stanceDetails;

        /// <summary>
        /// A second call returns at once, and the teardown order matters. Subscriptions stop first
        /// so no handler adds or removes entries mid-teardown. Hidden traces and current entries
        /// are disposed next, then the stance details.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // Must come before the loops so a settings change cannot change
                // LayoutEntriesSource while it is being enumerated.
                _subs.Dispose();
                // Traces that a path setting has removed from the source are disposed first; the
                // loop below then disposes the overlays still in the source.
                foreach (var removedTrace in _copTraces.Where(t => !LayoutEntriesSource.Items.Contains(t)))
                {
                    removedTrace.Dispose();
                }

                // Disposes the entries still in the source that implement IDisposable, including
                // any traces still shown; the hidden ones were handled by the loop above.
                foreach (var disposable in LayoutEntriesSource.Items.OfType<IDisposable>())
                {
                    disposable.Dispose();
                }

                _stanceDetails.Dispose();
            }
            finally
            {
                // The finally block makes sure base disposal runs and the flag is set even if an
                // entry's Dispose throws, so later calls return early.
                base.Dispose();
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Plain stored values; nothing in this class sets or reads them.
        /// </summary>
        public override StanceDetailsDisplayMode StanceDetailsDisplayMode { get; set; }
        public override ICommand?                ChangeStanceDetailsDisplayModeCommand { get; set; }

        /// <summary>
        /// Assigned only in the constructor, and null when no live layout settings were passed.
        /// </summary>
        public override ISensorPlateLayoutSettingsVM? SensorPlateLayoutSettings { get; }
    }
}

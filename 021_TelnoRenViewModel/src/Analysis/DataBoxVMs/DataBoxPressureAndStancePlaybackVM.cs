/*
 * Builds and maintains the layer list for a pressure-and-stance data box that plays back a
 * recorded analysis entry. The constructor checks its inputs and restores the saved stance details
 * mode. It then creates the stance details and sensor plate settings view models and adds layout
 * entries to LayoutEntriesSource in a fixed sequence: plate overlays, the optional pressure map
 * with outlines, phase stance, COP traces and COP dots. Two subscriptions to GUI settings add or
 * remove the trace entries whenever the path options change. The popup options write to those same
 * settings, so toggling an option updates the list through the subscriptions. Dispose ends the
 * subscriptions before disposing the list items.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.WPF.VM;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Geometry;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Settings.Hardware;
using UnitsNet;
using System.Linq;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
	internal class DataBoxPressureAndStancePlaybackVM : DataBoxPressureAndStanceBaseVM
	{
		private readonly GuiSettings _guiSettings;

		private bool _isDisposed;

		private readonly StanceDetailsPlaybackVM _stanceDetails;

		private StanceDetailsDisplayMode _stanceDetailsDisplayMode;

		/// <summary>
		/// Holds the two settings subscriptions, the orientation sync subscription and the trace
		/// cleanup action. Dispose releases all of them first.
		/// </summary>
		private readonly DisposableGroup _subs = new DisposableGroup();

		private readonly PhaseStanceVM _phaseStance;

		public override StanceDetailsDisplayMode StanceDetailsDisplayMode
		{
			get => _stanceDetailsDisplayMode;
			set
			{
				// The change notification is raised first. The value is then written to
				// GuiSettings, so the constructor restores this choice the next time the data box
				// is built.
				this.RaiseAndSetIfChanged(ref _stanceDetailsDisplayMode, value, "StanceDetailsDisplayMode");
				_guiSettings.UpdateAndSaveIfNeeded<StanceDetailsDisplayMode, GuiSettings>((GuiSettings v) => v.PressureAndStanceStanceDetailsDisplayMode, value);
			}
		}

		public override ICommand ChangeStanceDetailsDisplayModeCommand { get; set; }

		public override IStanceDetailsVM StanceDetails => _stanceDetails;

		public override ISensorPlateLayoutSettingsVM SensorPlateLayoutSettings { get; }

		public DataBoxPressureAndStancePlaybackVM(Ref<IAnalysisEntryPressureAndStancePlayback> analysisEntry, FormatConfigFactory formatConfigFactory, ISensorPlateLayoutSettingsModel sensorPlateLayoutSettingsModel, ISettingsModel settingsModel, UnitValueVMFactory unitValueVMFactory, IObservable<DataBoxLayout> layoutObs, IObservable<CameraAngleEnum> videoViewCameraAngleObs, ISchedulers schedulers)
			: base(analysisEntry.Cast<IAnalysisEntryPressureAndStanceBase>(), layoutObs, videoViewCameraAngleObs, schedulers)
		{
			// Only these three arguments are checked here. analysisEntry is dereferenced below
			// without a check.
			if (sensorPlateLayoutSettingsModel == null)
			{
				throw new ArgumentNullException("sensorPlateLayoutSettingsModel");
			}
			if (settingsModel == null)
			{
				throw new ArgumentNullException("settingsModel");
			}
			if (unitValueVMFactory == null)
			{
				throw new ArgumentNullException("unitValueVMFactory");
			}
			_guiSettings = settingsModel.Gui;
			// The backing field is assigned directly rather than through the property, so
			// construction does not write the setting straight back.
			_stanceDetailsDisplayMode = _guiSettings.PressureAndStanceStanceDetailsDisplayMode;
			SensorPlateLayoutSettings = new SensorPlateLayoutSettingsPlaybackVM(formatConfigFactory, settingsModel, sensorPlateLayoutSettingsModel, analysisEntry.Value, schedulers);
			// Rotation reaches the stance details as a stream of angles. For example, a Rotation
			// of 90 becomes Angle.FromDegrees(90).
			_stanceDetails = new StanceDetailsPlaybackVM(analysisEntry.Value, unitValueVMFactory, analysisEntry.Value.State, analysisEntry.Value.CoPView, this.WhenAnyValue((DataBoxPressureAndStancePlaybackVM vm) => vm.Rotation).Select((double v) => Angle.FromDegrees(v)), _guiSettings);
			// Overlays come from the device rects fetched with true. The outlines below use the
			// same call with false and are only added when a pressure pad view exists.
			foreach (RectWithUnits rectGlobal in analysisEntry.Value.ActiveLayout.GetRectsGlobalAllDevices(analysisEntry.Value.SensorPlateVersion, true))
			{
				PlateOverlayVM plateOverlayVM = new PlateOverlayVM(rectGlobal, 10);
				LayoutEntriesSource.Add(plateOverlayVM);
			}
			if (analysisEntry.Value.PressurePadView != null)
			{
				PressureMapPlaybackVM pressureMapVM = new PressureMapPlaybackVM(_guiSettings, analysisEntry.Value.State, analysisEntry.Value.PressurePadView, 20);
				LayoutEntriesSource.Add(pressureMapVM);
				foreach (RectWithUnits outlineRect in analysisEntry.Value.ActiveLayout.GetRectsGlobalAllDevices(analysisEntry.Value.SensorPlateVersion, false))
				{
					PlateOutlineVM outlineVM = new PlateOutlineVM(outlineRect, 30);
					LayoutEntriesSource.Add(outlineVM);
				}
			}
			_phaseStance = new PhaseStanceVM(analysisEntry.Value, _guiSettings, 40);
			LayoutEntriesSource.Add(_phaseStance);
			// All three traces are created whatever the settings say, so the subscriptions can add
			// them later. Only the traces enabled at construction time are placed in the list now.
			CenterOfPressureTracePlaybackVM leftFootTrace = new CenterOfPressureTracePlaybackVM(_guiSettings, analysisEntry.Value.State, analysisEntry.Value, CopTraceTypeEnum.LeftFootOnlyCOP, 50, schedulers);
			CenterOfPressureTracePlaybackVM rightFootTrace = new CenterOfPressureTracePlaybackVM(_guiSettings, analysisEntry.Value.State, analysisEntry.Value, CopTraceTypeEnum.RightFootOnlyCOP, 60, schedulers);
			CenterOfPressureTracePlaybackVM centerTrace = new CenterOfPressureTracePlaybackVM(_guiSettings, analysisEntry.Value.State, analysisEntry.Value, CopTraceTypeEnum.CenterOfPressure, 70, schedulers);
			if (_guiSettings.WeightShiftDataBox.ShowCombinedCopPath)
			{
				LayoutEntriesSource.Add(centerTrace);
			}
			if (_guiSettings.WeightShiftDataBox.ShowIndividualFootCopPath)
			{
				LayoutEntriesSource.Add(leftFootTrace);
				LayoutEntriesSource.Add(rightFootTrace);
			}
			CenterOfPressureDotsPlaybackVM copDotsVM = new CenterOfPressureDotsPlaybackVM(_guiSettings, analysisEntry.Value.State, analysisEntry.Value, 100);
			LayoutEntriesSource.Add(copDotsVM);
			// The Contains checks make adding idempotent. If the traces were already added above,
			// a settings emission never inserts them a second time.
			_subs.Add(_guiSettings.GetReactiveProperty((GuiSettings s) => s.WeightShiftDataBox.ShowIndividualFootCopPath).Subscribe(delegate(bool showIndividualPaths)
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
					return;
				}
				// RemoveMany leaves the traces undisposed. The cleanup action in _subs disposes
				// them if they are still out of the list at dispose time.
				LayoutEntriesSource.RemoveMany([leftFootTrace, rightFootTrace]);
			}));
			_subs.Add(_guiSettings.GetReactiveProperty((GuiSettings s) => s.WeightShiftDataBox.ShowCombinedCopPath).Subscribe(delegate(bool showCombinedPath)
			{
				if (showCombinedPath)
				{
					// The match is by trace type rather than by reference, so any CenterOfPressure
					// trace already in the list blocks the add.
					if (!LayoutEntriesSource.Items.Any((IPlateLayoutEntryVM item) => item is CenterOfPressureTracePlaybackVM { TraceType: CopTraceTypeEnum.CenterOfPressure }))
					{
						LayoutEntriesSource.Add(centerTrace);
					}
				}
				else
				{
					// Every CenterOfPressure trace is removed. ToArray snapshots the matches
					// before the list is changed.
					LayoutEntriesSource.RemoveMany(LayoutEntriesSource.Items.OfType<CenterOfPressureTracePlaybackVM>().Where((CenterOfPressureTracePlaybackVM trace) => trace.TraceType == CopTraceTypeEnum.CenterOfPressure).ToArray());
				}
			}));
			// Traces that are not in the list at dispose time are disposed here; the others are
			// disposed with the list items.
			_subs.Add(Disposable.Create(delegate
			{
				// This action runs during _subs.Dispose, before the list items are disposed, so
				// the membership test still sees the final list.
				foreach (CenterOfPressureTracePlaybackVM trace in new[] { leftFootTrace, rightFootTrace, centerTrace })
				{
					if (!LayoutEntriesSource.Items.Contains(trace))
					{
						(trace as IDisposable)?.Dispose();
					}
				}
			}));
			HasOptionsOther = true;
			// Choosing an option sets SelectedSubView. The subscription below carries the opposite
			// direction, so changes made elsewhere also show in the option.
			DataBoxOptionObjectEnumVM<PerspectiveSubView> orientationOptions = new DataBoxOptionObjectEnumVM<PerspectiveSubView>(delegate(PerspectiveSubView value)
			{
				SelectedSubView = value;
			}, SubViews.Cast<PerspectiveSubView>().ToArray(), (PerspectiveSubView value) => value.Name, "View perspective", (PerspectiveSubView)SelectedSubView);
			_subs.Add(this.WhenAnyValue((DataBoxPressureAndStancePlaybackVM vm) => vm.SelectedSubView).Cast<PerspectiveSubView>().Subscribe(delegate(PerspectiveSubView selectedView)
			{
				// Null views are skipped, and so is an option that already holds the same object.
				// This stops the option from being set again to the view it just selected.
				if (selectedView != null && (object)orientationOptions.ObjectValue != selectedView)
				{
					orientationOptions.Value = selectedView.Name;
				}
			}));
			AddPopupOptionGroup("Orientation", [orientationOptions]);
			// The callback goes through the StanceDetailsDisplayMode property, so one choice both
			// raises the property change and saves the setting.
			DataBoxOptionSettingsEnumVM<GuiSettings, StanceDetailsDisplayMode> stanceDetailsDisplayModeCheckbox = new DataBoxOptionSettingsEnumVM<GuiSettings, StanceDetailsDisplayMode>(delegate(StanceDetailsDisplayMode checkedValue)
			{
				StanceDetailsDisplayMode = checkedValue;
			}, _guiSettings, (GuiSettings s) => s.PressureAndStanceStanceDetailsDisplayMode, "Stance details display mode");
			AddPopupOptionGroup("Stance", [stanceDetailsDisplayModeCheckbox]);
			// These checkboxes only update GuiSettings. The subscriptions above then add or remove
			// the matching trace entries.
			DataBoxOptionSettingsBoolVM<GuiSettings> showCombinedPathCheckbox = new DataBoxOptionSettingsBoolVM<GuiSettings>(delegate(bool checkedValue)
			{
				_guiSettings.UpdateAndSaveIfNeeded((GuiSettings v) => v.WeightShiftDataBox.ShowCombinedCopPath, checkedValue);
			}, _guiSettings, (GuiSettings s) => s.WeightShiftDataBox.ShowCombinedCopPath, "Show combined COP path");
			DataBoxOptionSettingsBoolVM<GuiSettings> showIndividualPathsCheckbox = new DataBoxOptionSettingsBoolVM<GuiSettings>(delegate(bool checkedValue)
			{
				_guiSettings.UpdateAndSaveIfNeeded((GuiSettings v) => v.WeightShiftDataBox.ShowIndividualFootCopPath, checkedValue);
			}, _guiSettings, (GuiSettings s) => s.WeightShiftDataBox.ShowIndividualFootCopPath, "Show individual foot COP paths");
			AddPopupOptionGroup("Paths", [showCombinedPathCheckbox, showIndividualPathsCheckbox]);
			// Each run moves to the value returned by Next() and saves it through the property
			// setter.
			ChangeStanceDetailsDisplayModeCommand = new DelegateCommand(delegate
			{
				StanceDetailsDisplayMode = StanceDetailsDisplayMode.Next();
			});
		}

		public override void Dispose()
		{
			// Repeated calls are ignored once disposal has completed.
			if (_isDisposed)
			{
				return;
			}
			try
			{
				// Subscriptions end first, so settings changes can no longer alter the list while
				// its items are being disposed.
				_subs.Dispose();
				foreach (IDisposable item in LayoutEntriesSource.Items.OfType<IDisposable>())
				{
					item.Dispose();
				}
				_phaseStance.Dispose();
				_stanceDetails.Dispose();
			}
			finally
			{
				// Inside finally, the base disposal and the flag are reached even when one of the
				// disposals above throws.
				base.Dispose();
				_isDisposed = true;
			}
		}
	}
}

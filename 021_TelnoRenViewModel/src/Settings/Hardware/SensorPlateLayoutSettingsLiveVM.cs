/*
 * Keeps the live sensor plate layout settings in step with several models. It takes the first
 * sensor plate device view model as Layout and builds the list of device layouts to pick from,
 * filtered by the licensed branding. For dual plates with a custom gap it exposes gap, maximum gap
 * and position. Model values arrive through subscriptions on the UI dispatcher, and user edits go
 * back the other way: Gap edits are stored, Position edits recompute Gap, and layout picks go to
 * the active layout model or to the station being edited. The _suppressWrite and _writingDepth
 * guards stop list repopulation and layout writes from triggering each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MotionCatalyst.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using static TelnoRen.Licensing.Core.MotionCatalystLicense;
using TelnoRen.Model.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using UnitsNet;
using UnitsNet.Units;
using MelraLin.Utils.Rx;
using Unit = System.Reactive.Unit;

namespace TelnoRen.ViewModel.Settings.Hardware
{
   public sealed partial class SensorPlateLayoutSettingsLiveVM : SensorPlateLayoutSettingsBaseVM, ISensorPlateLayoutSettingsLiveVM, IDisposable
   {
      private bool _isDisposed;

      /// <summary>
      /// Every subscription made in the constructor is added to this group and released together in
      /// Dispose.
      /// </summary>
      private readonly DisposableGroup _cds = new();
      /// <summary>
      /// Backs ShowComponentDetection. It is created as the last step of the constructor from the
      /// combined detection stream.
      /// </summary>
      private readonly ObservableAsPropertyHelper<bool> _showComponentDetectionProp;
      /// <summary>
      /// Backs SupportsCustomPosition, which is true while the selected plate version is an
      /// IDualSensorWithCustomGap.
      /// </summary>
      private readonly ObservableAsPropertyHelper<bool> _supportsCustomPositionObs;

      /// <summary>
      /// Tolerance used by UpdateLayout. A new gap within 0.1 mm of the stored one is not written
      /// back, so a stored 250.00 mm and a new 250.05 mm count as equal.
      /// </summary>
      private const double GapResolutionMillimeters = 0.1;

      private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
      private readonly ISensorPlateLayoutSettingsModel _sensorPlateLayoutSettingsModel;
      /// <summary>
      /// Null in single-station mode. The constructor accepts this and the other two per-station
      /// dependencies only when all are set or all are null.
      /// </summary>
      private readonly IStationModel? _stationModel;
      private readonly IDeviceLayoutModel? _deviceLayoutModel;
      private readonly ISchedulers _schedulers;

      // Id of the currently active station, compared with the selected tab before a layout choice is written.
      private Guid _activeStationId = Guid.Empty;

      // Most recent selected station tab (per-station only). Needed to resolve the persisted station when a layout is picked.
      private IStationTabVM? _latestSelectedStationTab;

      // Suppresses layout writes while the layout list is being repopulated.
      private bool _suppressWrite;

      // Suppresses HandleSelectedSensorPlateVersion while a layout write for another station is in progress.
      private int _writingDepth;

      /// <summary>
      /// Rebuilt by HandleSelectedSensorPlateVersion on each version or branding arrival. It is
      /// empty when the version offers no layouts.
      /// </summary>
      [Reactive] public partial IDeviceLayoutSelectorVM[] DeviceLayouts { get; private set; }

      /// <summary>
      /// Set to true only when more than one layout survives the license filter.
      /// </summary>
      [Reactive] public partial bool ShowLayoutSelector { get; set; }

      [Reactive] public partial bool ShowGapLabel { get; private set; }

      /// <summary>
      /// Set both by the user and by repopulation. The write subscription ignores the second case
      /// through _suppressWrite.
      /// </summary>
      [Reactive] public partial IDeviceLayoutSelectorVM SelectedDeviceLayout { get; set; }

      public IDeviceLayoutComponentDetectionVM ComponentDetection { get; }

      /// <summary>
      /// Holds the first ISensorPlateDeviceVM in the device list, or null when the list has none.
      /// </summary>
      public ISensorPlateDeviceVM Layout
      {
         get => _layout;
         set => this.RaiseAndSetIfChanged(ref _layout, value);
      }

      /// <summary>
      /// Copied from the branding stream on the UI dispatcher and read by ShouldShowLayout when the
      /// layout list is filtered.
      /// </summary>
      private bool _hasBaseballLicense;
      private bool _hasSoftballLicense;

      public bool ShowComponentDetection => _showComponentDetectionProp.Value;

      public override bool SupportsCustomPosition => _supportsCustomPositionObs.Value;

      private double _gap;
      private ISensorPlateDeviceVM _layout;

      public override double Gap
      {
         get => _gap;
         set
         {
            // The value is clamped to the range 0 to MaximumGap before it is stored. With
            // MaximumGap 30, setting 45 stores 30 and setting -2 stores 0. While MaximumGap is 0
            // any value becomes 0.
            if (value < 0d)
               value = 0d;
            if (value > MaximumGap)
               value = MaximumGap;
            this.RaiseAndSetIfChanged(ref _gap, value);
         }
      }

      private SensorPlateWithCustomGapType _plateType;

      /// <summary>
      /// Assigned only when a custom-gap version arrives, so other versions leave the previous
      /// value in place.
      /// </summary>
      public override SensorPlateWithCustomGapType PlateType
      {
         get => _plateType;
         protected set => this.RaiseAndSetIfChanged(ref _plateType, value);
      }

      private double _maximumGap;

      /// <summary>
      /// Expressed in the current stance width unit. It is zero when the selected version has no
      /// custom gap.
      /// </summary>
      public override double MaximumGap
      {
         get => _maximumGap;
         protected set => this.RaiseAndSetIfChanged(ref _maximumGap, value);
      }

      private SensorPlatesPositionEnum _position;

      public override SensorPlatesPositionEnum Position
      {
         get => _position;
         set => this.RaiseAndSetIfChanged(ref _position, value);
      }

      /// <summary>
      /// Wires every stream in place. The optional trio selectedStationTab, deviceLayoutModel and
      /// stationModel switches the layout source from the active station to the station of the
      /// selected tab.
      /// </summary>
      public SensorPlateLayoutSettingsLiveVM(
         FormatConfigFactory formatConfigFactory,
         MotionCatalyst.Settings.ISettingsModel settingsModel,
         ISensorPlateVersionModel sensorPlateVersionModel,
         IDeviceLayoutComponentDetectionVM componentDetection,
         ISensorPlateDevicesListVM sensorPlateDevicesListVM,
         IDetectedSensorPlateDevicesModel detectedSensorPlateDevicesModel,
         IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
         ISensorPlateLayoutSettingsModel sensorPlateLayoutSettingsModel,
         ISchedulers schedulers,
         IDeviceLayoutModel? deviceLayoutModel = null,
         IStationModel? stationModel = null,
         IObservable<IStationTabVM>? selectedStationTab = null,
         ILicensedProductModel? licensedProductModel = null)
         : base(formatConfigFactory, settingsModel)
      {
         ArgumentNullException.ThrowIfNull(sensorPlateVersionModel);
         ArgumentNullException.ThrowIfNull(sensorPlateDevicesListVM);
         ArgumentNullException.ThrowIfNull(detectedSensorPlateDevicesModel);
         ArgumentNullException.ThrowIfNull(sensorPlateLayoutSettingsModel);
         ArgumentNullException.ThrowIfNull(schedulers);

         _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel ?? throw new ArgumentNullException(nameof(activeSensorPlateLayoutModel));
         _sensorPlateLayoutSettingsModel = sensorPlateLayoutSettingsModel;
         _schedulers = schedulers;
         _stationModel = stationModel;
         _deviceLayoutModel = deviceLayoutModel;

         // Per-station layout settings requires all three per-station dependencies.
         int perStationDepCount = (selectedStationTab != null ? 1 : 0)
                               + (deviceLayoutModel != null  ? 1 : 0)
                               + (stationModel != null       ? 1 : 0);
         // With 0 dependencies the single-station source is used, and with 3 the per-station
         // source is used. Any other count, such as a tab stream with no station model, throws
         // here.
         if (perStationDepCount > 0 && perStationDepCount < 3)
         {
            throw new ArgumentException(
               $"Per-station layout settings require all three dependencies: selectedStationTab, deviceLayoutModel, and stationModel. " +
               $"Got {perStationDepCount}/3.");
         }

         // Track the user's resolved branding so the layout picker only offers layouts the license permits. Null licensedProductModel defaults to "no license".
         IObservable<(bool hasBaseballLicense, bool hasSoftballLicense)> brandingObs;
         if (licensedProductModel != null)
         {
            // A license counts when the branding matches or its feature flag is set.
            // Replay(1).RefCount lets both subscribers below share one upstream subscription, and
            // the second one still receives the latest value.
            brandingObs = licensedProductModel.Branding
               .CombineLatest(
                     licensedProductModel.Features.Branding.Baseball,
                     licensedProductModel.Features.Branding.Softball,
                     (branding, isBaseballFlag, isSoftballFlag) =>
                     {
                        bool hasBaseball = branding == LicenseSoftwareBranding.Baseball || isBaseballFlag;
                        bool hasSoftball = branding == LicenseSoftwareBranding.Softball || isSoftballFlag;
                        return (hasBaseball, hasSoftball);
                     })
               .Replay(1)
               .RefCount();
         }
         else
         {
            // Emits a single value, so the CombineLatest with the version stream still produces
            // output when there is no license model.
            brandingObs = Observable.Return((hasBaseballLicense: false, hasSoftballLicense: false));
         }

         ComponentDetection = componentDetection ?? throw new ArgumentNullException(nameof(componentDetection));
         // Starts empty until the first version arrives.
         DeviceLayouts = Array.Empty<IDeviceLayoutSelectorVM>();

         // ToCollection emits the whole list on each change, so Layout is re-chosen from the
         // current snapshot each time.
         _cds.Add(sensorPlateDevicesListVM.SensorPlateDevicesList
                                          .Connect()
                                          .ToCollection()
                                          .ObserveOn(_schedulers.UiDispatcher)
                                          .Subscribe(allDeviceVMs => Layout = allDeviceVMs.OfType<ISensorPlateDeviceVM>().FirstOrDefault()));

         IObservable<ISensorPlateVersionWithDeviceLayout> versionWithLayoutLive;
         if (selectedStationTab != null && deviceLayoutModel != null && stationModel != null)
         {
            // Capture the latest selected tab so the SelectedDeviceLayout subscription can resolve the persisted station.
            selectedStationTab
               .ObserveOn(_schedulers.UiDispatcher)
               .Subscribe(tab => _latestSelectedStationTab = tab)
               .AddTo(_cds);

            // With no active station the id becomes Guid.Empty, which never matches a tab's
            // station, so picks are then routed as writes to an inactive station.
            stationModel.ActiveStation
                        .ObserveOn(_schedulers.UiDispatcher)
                        .Subscribe(station => _activeStationId = station?.Id ?? Guid.Empty)
                        .AddTo(_cds);

            // Only the arrival matters here. Each saved layout re-evaluates the
            // version-with-layout for the current tab.
            IObservable<Unit> layoutSavedTrigger = activeSensorPlateLayoutModel.AnyLayoutSaved.Select(_ => Unit.Default);

            // CombineLatest emits only after each source has produced a value; StartWith keeps the
            // station list from holding it back. A null tab, or a tab whose station is not in the
            // list, yields null, and the handler then clears the selector.
            versionWithLayoutLive = selectedStationTab
               .CombineLatest(layoutSavedTrigger,
                              stationModel.Stations
                                          .Connect()
                                          .ToCollection()
                                          .StartWith(Array.Empty<IReadOnlyCollection<IStation>>()),
                              sensorPlateVersionModel.SelectedSensorPlateVersion,
                              (tab, _, stations, selectedVersion) =>
                                 (
                                    station: tab == null
                                       ? null
                                       : stations.FirstOrDefault(s => s.Id == tab.StationId),
                                    selectedVersion: selectedVersion))
               .ObserveOn(_schedulers.UiDispatcher)
               .Select(t => t.station != null && t.selectedVersion != null
                  ? deviceLayoutModel.GetVersionWithLayoutForStation(t.station, t.selectedVersion)
                  : null);
         }
         else
         {
            // In single-station mode the active layout model supplies the version and layout
            // directly.
            versionWithLayoutLive = activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive;
         }

         // Branding + version arrivals serialized on the UI scheduler. CombineLatest so the layout list is rebuilt when branding changes.
         _cds.Add(brandingObs
            .ObserveOn(_schedulers.UiDispatcher)
            .Subscribe(v =>
            {
               _hasBaseballLicense = v.hasBaseballLicense;
               _hasSoftballLicense = v.hasSoftballLicense;
            }));

         // The branding value itself is dropped. Its arrival re-runs the handler so the list is
         // filtered again, and ShouldShowLayout reads the flags from fields.
         _cds.Add(versionWithLayoutLive
                   .CombineLatest(brandingObs, (versionWithLayout, _) => versionWithLayout)
                   .ObserveOn(_schedulers.UiDispatcher)
                   .Subscribe(HandleSelectedSensorPlateVersion));

         // True only when a version is selected, it equals the version detected on the first
         // device view model, more than one hardware device is present, and the version is
         // multi-force. An error is logged and ends the stream, so the property keeps its last
         // value.
         IObservable<bool> showComponentDetection = detectedSensorPlateDevicesModel.SensorPlateDevices
                                                                                    .CombineLatest(
                                                                                                   sensorPlateDevicesListVM.SensorPlateDevicesList.Connect().ToCollection(),
                                                                                                   sensorPlateVersionModel.SelectedSensorPlateVersion,
                                                                                                   (hwDevices, allDeviceVMs, sensorPlateVersion) =>
                                                                                                   {
                                                                                                      if (sensorPlateVersion == null)
                                                                                                      {
                                                                                                         return false;
                                                                                                      }

                                                                                                      return sensorPlateVersion.Equals(allDeviceVMs.FirstOrDefault()?.DescAndDevices.SensorPlateVersionDetected) &&
                                                                                                             hwDevices.Count > 1 &&
                                                                                                             DoesSensorPlateVersionSupportComponentDetection(sensorPlateVersion);
                                                                                                   })
                                                                                    .Catch<bool, Exception>(e =>
                                                                                                            {
                                                                                                               Log.VM.Error(e, $"Error when determining whether devices support component detection or not");
                                                                                                               return Observable.Empty<bool>();
                                                                                                            });

         // Skip(1) drops the initial value WhenAnyValue emits on subscribe, so construction does
         // not write a gap. Each later change goes to UpdateLayout.
         _cds.Add(this.WhenAnyValue(v => v.Gap)
                      .Skip(1)
                      .Subscribe(UpdateLayout));
         // Emits only once the version stream has produced a value, because WithLatestFrom waits
         // for it. Each position change then recomputes Gap for that version.
         _cds.Add(this.WhenAnyValue(v => v.Position)
                      .Skip(1)
                      .WithLatestFrom(sensorPlateVersionModel
                                         .SelectedSensorPlateVersion,
                                      (position, plateVersion) => (position, plateVersion))
                      .Subscribe(v => UpdateGapBasedOnPosition(v.position, v.plateVersion)));

         _supportsCustomPositionObs = sensorPlateVersionModel
            .SelectedSensorPlateVersion
            .Select(persistedVersion => persistedVersion is IDualSensorWithCustomGap)
            .ToProperty(this, vm => vm.SupportsCustomPosition, scheduler: null);

         // Recomputed on each version change and on each saved general setting, so the maximum is
         // re-expressed in the stance width unit read at that moment. For example, a 0.5 m maximum
         // shown in centimetres gives 50.
         _cds.Add(sensorPlateVersionModel.SelectedSensorPlateVersion
                                         .Select(v => (v as IDualSensorWithCustomGap)
                                                ?.MaximumGap ?? Length.Zero)
                                         .CombineLatest(settingsModel.General.GetSavedObservable(),
                                                        (maximumGap, _) => maximumGap)
                                         .ObserveOn(_schedulers.UiDispatcher)
                                         .Subscribe(maximumGap =>
                                                    {
                                                       LengthUnit stanceWidthUnit = FormatConfigFactory.Length.GetStanceWidthUnit();
                                                       MaximumGap = maximumGap.As(stanceWidthUnit);
                                                    }));

         // The stored custom gap is pushed into Gap and Position once it is loaded. It is paired
         // with the latest version because only custom-gap versions accept it.
         _cds.Add(sensorPlateLayoutSettingsModel
                  .CustomGapLive
                  .WhereIsLoaded()
                  .Select(v => v.Value)
                  .WithLatestFrom(sensorPlateVersionModel.SelectedSensorPlateVersion)
                  .ObserveOn(_schedulers.UiDispatcher)
                  .Subscribe(res => UpdateInfo(res.First, res.Second)));

         // The user's layout pick is turned into a persisted layout. It is written through the
         // active layout model when the tab shows the active station, and otherwise to the device
         // layout model and the tab's station record.
         _cds.Add(this.WhenAnyValue(v => v.SelectedDeviceLayout)
                      .Skip(1)
                      .WhereNotNull()
                      .Where(_ => !_suppressWrite)                              // ignore programmatic init / population
                      .WithLatestFrom(sensorPlateVersionModel
                                         .SelectedSensorPlateVersion,
                                      (layout, version) => (layout, version))
                      .Where(v => v.version != null)
                      .Subscribe(v =>
                                 {
                                    try
                                    {
                                       // Built from the selector's name and id, which
                                       // HandleSelectedSensorPlateVersion took from the version's
                                       // layout list.
                                       var deviceLayout = new DeviceLayoutWithName(v.layout.Name, v.layout.LayoutDeviceId);

                                       // Snapshot tab + active station BEFORE the write so a tab switch between user pick and write dispatch can't redirect the write to the wrong station.
                                       var selectedTab = _latestSelectedStationTab;
                                       var capturedActiveStationId = _activeStationId;

                                       // Ignore picks not available for the selected version.
                                       if (!v.version!.GetDeviceLayoutIds().Any(l => l.ID == v.layout.LayoutDeviceId))
                                       {
                                          Log.VM.Warn($"Ignoring stale device layout {v.layout.LayoutDeviceId} for version {v.version.Version}");
                                          return;
                                       }

                                       // True in single-station mode, before any tab has arrived,
                                       // or when the tab shows the active station.
                                       bool tabMatchesActiveStation = _stationModel == null ||
                                                                      selectedTab == null ||
                                                                      capturedActiveStationId == selectedTab.StationId;
                                       if (tabMatchesActiveStation || _stationModel == null)
                                       {
                                          _activeSensorPlateLayoutModel.CreateAndSetDeviceLayoutSettings(v.version!, deviceLayout);
                                       }
                                       else
                                       {
                                          if (_deviceLayoutModel == null)
                                          {
                                             throw new InvalidOperationException(
                                                "EnsureLayoutEntry called for inactive station but IDeviceLayoutModel was not provided.");
                                          }

                                          // Write layout first inside the suppression window, then persist DeviceLayoutId.
                                          _writingDepth++;
                                          try
                                          {
                                             _deviceLayoutModel.EnsureLayoutEntry(v.version!, deviceLayout);

                                             // The station's DeviceLayoutId is updated, and the
                                             // station list saved, only when the id actually
                                             // differs, so re-picking the same layout saves
                                             // nothing.
                                             var station = _stationModel.Stations.Items.FirstOrDefault(s => s.Id == selectedTab!.StationId);
                                             if (station != null && station.DeviceLayoutId != v.layout.LayoutDeviceId)
                                             {
                                                station.DeviceLayoutId = v.layout.LayoutDeviceId;
                                                _stationModel.SaveStations();
                                             }
                                          }
                                          finally
                                          {
                                             _writingDepth--;
                                          }
                                       }
                                    }
                                    catch (Exception e)
                                    {
                                       // The exception is caught inside the handler, so a failed
                                       // write is only logged and later picks are still handled.
                                       Log.VM.Warn(e, $"Failed to handle layout selection change");
                                    }
                                 }));

         _showComponentDetectionProp = showComponentDetection.ToProperty(this, vm => vm.ShowComponentDetection, scheduler: null);
      }

      /// <summary>
      /// Applies one version-with-layout to the view: it sets the gap label and plate type, then
      /// rebuilds and preselects the layout list, or clears it when the version has no layouts.
      /// </summary>
      private void HandleSelectedSensorPlateVersion(ISensorPlateVersionWithDeviceLayout? versionWithLayout)
      {
         // Skip repopulation while a layout write is in progress.
         if (_writingDepth > 0)
            return;

         ShowGapLabel = versionWithLayout?.Version is IDualSensorWithCustomGap;

         if (versionWithLayout?.Version is IDualSensorWithCustomGap customGap)
         {
            PlateType = GetCustomGapSensorPlateType(customGap);
         }

         // Covers both a null input and a version without layouts. The selector is hidden and
         // emptied, and the rest of the method is skipped.
         if (versionWithLayout?.Version is not ISensorPlateWithLayout sensorPlateWithLayout)
         {
            ShowLayoutSelector = false;
            DeviceLayouts = Array.Empty<IDeviceLayoutSelectorVM>();
            SelectedDeviceLayout = null;
            return;
         }

         // Assigning SelectedDeviceLayout below would otherwise reach the write subscription and
         // persist a layout the user never picked.
         _suppressWrite = true;
         try
         {
            // Unnamed layouts and those ShouldShowLayout rejects for the current license flags are
            // dropped.
            DeviceLayouts = sensorPlateWithLayout.LayoutDeviceIds
                                                 .Where(layout => layout.Name != null && ShouldShowLayout(layout.Name, versionWithLayout.Version))
                                                 .Select(layout => (IDeviceLayoutSelectorVM) new DeviceLayoutSelectorVM(sensorPlateWithLayout, layout.Name, layout.ID))
                                                 .ToArray();
            // The stored layout id is preferred, then the first entry, then null for an empty
            // list. With [A, B] and B stored, B is chosen; if B was filtered out, A is chosen.
            SelectedDeviceLayout = DeviceLayouts.FirstOrDefault(l => l.LayoutDeviceId.Equals(versionWithLayout.DeviceLayout.DeviceLayoutId))
                                 ?? DeviceLayouts.FirstOrDefault();
         }
         finally
         {
            _suppressWrite = false;
         }

         ShowLayoutSelector = DeviceLayouts.Length > 1;
      }

      /// <summary>
      /// Converts the edited gap from the stance width unit to a Length and stores it for the live
      /// view port, unless it matches the stored value within GapResolutionMillimeters.
      /// </summary>
      private void UpdateLayout(double gap)
      {
         LengthUnit unit = FormatConfigFactory.Length.GetStanceWidthUnit();
         Length valueInMillimeters = Length.From(gap, unit);

         var stored = _sensorPlateLayoutSettingsModel.CustomGapLive.Value?.Value;
         // When no value is loaded yet, the comparison is skipped and the gap is always written.
         if (stored is { } current &&
             current.Equals(valueInMillimeters, Length.FromMillimeters(GapResolutionMillimeters)))
         {
            return;
         }

         _sensorPlateLayoutSettingsModel.UpdateTakeGapByViewPortState(ViewPortStateEnum.Live, valueInMillimeters);
      }

      /// <summary>
      /// Turns a position choice into a gap, in the stance width unit, for custom-gap versions
      /// only.
      /// </summary>
      private void UpdateGapBasedOnPosition(SensorPlatesPositionEnum position, ISensorPlateVersion sensorPlateVersion)
      {
         // Position only applies to sensor plate versions with a custom gap.
         if (sensorPlateVersion is not IDualSensorWithCustomGap customGapSensorPlateVersion)
         {
            return;
         }

         LengthUnit stanceWidthUnit = FormatConfigFactory.Length.GetStanceWidthUnit();
         // Narrow (together) maps to 0 and Wide (separate) to the version maximum. Custom keeps the current gap,
         // and Gap's setter raises no change for an equal value. Any other enum value throws on
         // the subscription thread.
         Gap = position switch
               {
                  SensorPlatesPositionEnum.Narrow => Length.Zero.As(stanceWidthUnit),
                  SensorPlatesPositionEnum.Wide => customGapSensorPlateVersion.MaximumGap.As(stanceWidthUnit),
                  SensorPlatesPositionEnum.Custom   => Gap,
                  _ => throw new ArgumentOutOfRangeException(nameof(position), position, "Position of plates not handled.")
               };
      }

      /// <summary>
      /// Applies a stored gap to the view. Setting Gap re-enters UpdateLayout through its
      /// subscription, which finds the value equal within tolerance and writes nothing back.
      /// Position is derived from the version's own mapping of that gap.
      /// </summary>
      private void UpdateInfo(Length gap, ISensorPlateVersion version)
      {
         LengthUnit unit = FormatConfigFactory.Length.GetStanceWidthUnit();
         if (Gap.Equals(gap.As(unit)) == false)
         {
            if (version is IDualSensorWithCustomGap customGapVersion)
            {
               Gap = gap.As(unit);
               Position = customGapVersion.GetPlatePosition(gap);
            }
         }
      }

      /// <summary>
      /// Runs once: _isDisposed is set in the finally, so a throwing disposal is not retried.
      /// Because this method hides rather than overrides, a call through the base view model type
      /// runs only the base Dispose. Calls through IDisposable reach this method, since the class
      /// lists that interface itself.
      /// </summary>
      public new void Dispose()
      {
         if (_isDisposed)
         {
            return;
         }

         try
         {
            base.Dispose();
            _showComponentDetectionProp.Dispose();
            _supportsCustomPositionObs.Dispose();
            _cds.Dispose();
         }
         finally
         {
            _isDisposed = true;
         }
      }

      /// <summary>
      /// Versions other than BaseballSensorPlateVersion show every layout. For baseball versions,
      /// names starting with Softball need the softball license, Pitching needs the baseball
      /// license, and any other name needs either. With only a softball license, Pitching is hidden
      /// and the rest are shown.
      /// </summary>
      private bool ShouldShowLayout(string layoutName
                                  , ISensorPlateVersion sensorPlateVersion)
      {
         if (sensorPlateVersion is not BaseballSensorPlateVersion)
         {
            return true;
         }

         if (layoutName.StartsWith("Softball", StringComparison.OrdinalIgnoreCase))
         {
            return _hasSoftballLicense;
         }

         if (layoutName.Equals("Pitching", StringComparison.OrdinalIgnoreCase))
         {
            return _hasBaseballLicense;
         }

         return _hasBaseballLicense || _hasSoftballLicense;
      }

      /// <summary>
      /// Component detection applies only to multi-force plate versions.
      /// </summary>
      private static bool DoesSensorPlateVersionSupportComponentDetection(ISensorPlateVersion sensorPlateVersion) => sensorPlateVersion is IMultiForceSensorPlateVersion;
   }
}

/*
 * Keeps a playback take's sensor-plate gap and layout position in step with a shared settings
 * model, in the user's stance-width unit. The constructor reads the take's plate version and, when
 * it supports a custom gap, sets the plate type and enables custom positioning. Two subscriptions,
 * both tied to the disposable group, refresh the maximum gap and the displayed gap whenever
 * general settings are saved. User edits flow the other way: Position drives Gap, and Gap clamps
 * the value and writes it to every view port of the take.
 */
using System;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.ViewModel.Settings.Hardware
{
    public sealed class SensorPlateLayoutSettingsPlaybackVM : SensorPlateLayoutSettingsBaseVM,
        ISensorPlateLayoutSettingsPlaybackVM
    {
        #region members
        private bool _isDisposed;
        private readonly DisposableGroup _cds = new DisposableGroup();
        private readonly ISensorPlateLayoutSettingsModel _sensorPlateLayoutSettingsModel;
        private readonly IAnalysisEntryPressureAndStancePlayback _analysisEntryPressureAndStance;
        private double _gap;
        private SensorPlatesPositionEnum _position;
        private SensorPlateWithCustomGapType _plateType;
        private double _maximumGap;

        #endregion members

        #region constructor
        public SensorPlateLayoutSettingsPlaybackVM(
            FormatConfigFactory formatConfigFactory,
            ISettingsModel settingsModel,
            ISensorPlateLayoutSettingsModel sensorPlateLayoutSettingsModel,
            IAnalysisEntryPressureAndStancePlayback analysisEntryPressureAndStance,
            MelraLin.Utils.Rx.ISchedulers schedulers)
            : base(formatConfigFactory, settingsModel)
        {
            _sensorPlateLayoutSettingsModel = sensorPlateLayoutSettingsModel ??
                                              throw new ArgumentNullException(
                                                  nameof(sensorPlateLayoutSettingsModel));
            _analysisEntryPressureAndStance = analysisEntryPressureAndStance ??
                                              throw new ArgumentNullException(
                                                  nameof(analysisEntryPressureAndStance));

            // A plate version without a custom gap yields null here, which leaves PlateType at its
            // default and makes MaximumGap 0.
            var sensorWithCustomGap =
                analysisEntryPressureAndStance.SensorPlateVersion as IDualSensorWithCustomGap;

            if (sensorWithCustomGap is not null)
            {
                PlateType = GetCustomGapSensorPlateType(sensorWithCustomGap);
            }

            SupportsCustomPosition = sensorWithCustomGap is not null;

            // A save may change the stance-width unit, so the maximum is converted again on each
            // save; for example, a 0.3 m maximum in centimetres becomes 30.
            settingsModel.General.GetSavedObservable()
                .Subscribe(
                    _ =>
                    {
                        var stanceWidthUnit = FormatConfigFactory.Length.GetStanceWidthUnit();
                        MaximumGap = sensorWithCustomGap?.MaximumGap.As(stanceWidthUnit) ?? 0;
                    })
                .AddTo(_cds);

            // CombineLatest re-sends the last gap after each save, so a unit change re-converts
            // the shown gap even when the gap itself is unchanged. The handler sets bindable
            // properties, so it runs on the UI dispatcher.
            sensorPlateLayoutSettingsModel
                .GetCustomPlaybackGap((TelnoRen.Model.Interfaces.ViewPort)analysisEntryPressureAndStance.ViewPort)
                .DistinctUntilChanged()
                .CombineLatest(settingsModel.General.GetSavedObservable(), (customGap, _) => customGap)
                .ObserveOn(schedulers.UiDispatcher)
                .Subscribe(
                    v =>
                    {
                        UpdateInfo(v, sensorWithCustomGap);
                    })
                .AddTo(_cds);
        }

        /// <summary>
        /// Applies a gap coming from the model. It writes the backing fields directly instead of
        /// going through the Gap setter, so the value is not clamped and is not written back to the
        /// model.
        /// </summary>
        private void UpdateInfo(GapWrapper gap, IDualSensorWithCustomGap? sensorWithCustomGap)
        {
            var stanceWidthUnit = FormatConfigFactory.Length.GetStanceWidthUnit();
            // A gap with no value is shown as zero.
            var gapAsLength = gap.HasValue
                ? gap.Value.ToUnit(stanceWidthUnit)
                : Length.From(0, stanceWidthUnit);

            // If the converted gap already equals Gap, it returns early and Position is not
            // recomputed. Without a custom-gap sensor, nothing is updated at all.
            if (Gap.Equals(gapAsLength.As(stanceWidthUnit)) ||
                sensorWithCustomGap is null)
            {
                return;
            }

            _gap = gapAsLength.Value;
            // The position is derived from the gap by the plate version rather than stored
            // separately.
            _position = sensorWithCustomGap.GetPlatePosition(gapAsLength);
            this.RaisePropertyChanged(nameof(Gap));
            this.RaisePropertyChanged(nameof(Position));
        }

        #endregion constructor

        #region properties
        public override bool SupportsCustomPosition { get; }

        public override SensorPlateWithCustomGapType PlateType
        {
            get => _plateType;
            protected set => this.RaiseAndSetIfChanged(ref _plateType, value);
        }

        public override double MaximumGap
        {
            get => _maximumGap;
            protected set => this.RaiseAndSetIfChanged(ref _maximumGap, value);
        }

        public override double Gap
        {
            get => _gap;
            set
            {
                var stanceWidthUnit = FormatConfigFactory.Length.GetStanceWidthUnit();

                // Clamps to the range [0, MaximumGap]: with a maximum of 30, an input of -5
                // becomes 0 and 45 becomes 30. When MaximumGap is 0, every input ends up as 0.
                if (value < 0)
                {
                    value = Length.Zero.As(stanceWidthUnit);
                }

                if (value > MaximumGap)
                {
                    value = MaximumGap;
                }

                this.RaiseAndSetIfChanged(ref _gap, value);

                // This runs even when the value did not change, and it stores the gap for the
                // whole take in the current unit.
                _sensorPlateLayoutSettingsModel.UpdateTakeGapInAllViewPorts(
                    _analysisEntryPressureAndStance.TakeId,
                    Length.From(value, stanceWidthUnit));
            }
        }

        public override SensorPlatesPositionEnum Position
        {
            get => _position;
            set
            {
                var stanceWidthUnit = FormatConfigFactory.Length.GetStanceWidthUnit();
                this.RaiseAndSetIfChanged(ref _position, value);

                // Picking a layout drives Gap, so Narrow (together) stores MaximumGap and Wide (apart) stores
                // zero. Any other value leaves Gap unchanged.
                if (_position == SensorPlatesPositionEnum.Narrow)
                {
                    // Both branches go through the Gap setter, so the layout choice is clamped and
                    // also written to all view ports.
                    Gap = MaximumGap;
                }
                else if (_position == SensorPlatesPositionEnum.Wide)
                {
                    Gap = Length.Zero.As(stanceWidthUnit);
                }
            }
        }

        #endregion properties

        #region IDisposable
        public void Dispose()
        {
            // Repeated calls do nothing. The flag is set in finally, so a first call that throws
            // still counts as disposed.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                base.Dispose();
                // Ends both subscriptions, so no model or settings updates reach this instance
                // afterwards.
                _cds.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
        #endregion
    }
}

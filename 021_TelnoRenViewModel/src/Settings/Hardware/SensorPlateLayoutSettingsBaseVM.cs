/*
 * Serves as the base for sensor plate layout view models. It keeps a unit label for the stance
 * width in step with the saved general settings. It also maps dual plates with a custom gap to
 * their gap type, and it owns the subscriptions, which are released together on disposal.
 * Subclasses supply the gap, its maximum, the position and the plate type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.ViewModel.Settings.Hardware;

public abstract partial class SensorPlateLayoutSettingsBaseVM : ReactiveObject, ISensorPlateLayoutSettingsVM, IEnableLogger, IDisposable
{
        [Reactive] [AllowNull] public partial string UnitMetricLabel { get; private set; }

        protected readonly FormatConfigFactory FormatConfigFactory;

        protected SensorPlateLayoutSettingsBaseVM(
            FormatConfigFactory formatConfigFactory,
            ISettingsModel settingsModel)
        {
            ArgumentNullException.ThrowIfNull(formatConfigFactory);
            ArgumentNullException.ThrowIfNull(settingsModel);

            FormatConfigFactory = formatConfigFactory;

            // The label starts empty so that it is never null before the saved-settings observable
            // first emits.
            UnitMetricLabel = string.Empty;

            // Update the UI with measurement modification and changes
            settingsModel.General.GetSavedObservable()
                .Subscribe(_ =>
                {
                    // The unit is read again on each save, so a switch between metric and imperial
                    // in the general settings updates the label's abbreviation.
                    LengthUnit stanceWidthUnit = FormatConfigFactory.Length.GetStanceWidthUnit();
                    UnitMetricLabel = UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(stanceWidthUnit);
                })
                .AddTo(_cds);
        }


        protected static SensorPlateWithCustomGapType GetCustomGapSensorPlateType(IDualSensorWithCustomGap sensorPlateWithCustomGap)
        {
            // The dual pressure mat maps to Mat, and the dual force plate and the three launch pad
            // duals map to Bracket. Any other type that implements the interface throws, so a new
            // dual plate type must be added here.
            return sensorPlateWithCustomGap switch
            {
                SensorPlateVersion33_PressurePlateDual => SensorPlateWithCustomGapType.Mat,
                SensorPlateVersion34_ForcePlateDual3540 => SensorPlateWithCustomGapType.Bracket,
                SensorPlateVersion39_AxioForceLaunchPadDual => SensorPlateWithCustomGapType.Bracket,
                SensorPlateVersion41_AxioForceLaunchPadLiteDual => SensorPlateWithCustomGapType.Bracket,
                SensorPlateVersion43_AxioForceLaunchPadXLDual => SensorPlateWithCustomGapType.Bracket,
                _ => throw new ArgumentOutOfRangeException(nameof(sensorPlateWithCustomGap))
            };
        }

        #region Disposable state

        private bool _isDisposed;
        private readonly DisposableGroup _cds = new();

        public void Dispose()
        {
            // Repeated calls return early, so the group is disposed at most once.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _cds.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        #endregion
        
        #region Abstract Properties
        public abstract double Gap { get; set; }
        public abstract double MaximumGap { get; protected set; }
        public abstract SensorPlatesPositionEnum Position { get; set; }
        public abstract bool SupportsCustomPosition { get; }

        public abstract SensorPlateWithCustomGapType PlateType { get; protected set; }
        #endregion
}

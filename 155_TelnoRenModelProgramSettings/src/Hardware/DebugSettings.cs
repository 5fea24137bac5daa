using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;

using TelnoRen.Utilities.Math;

using System;
using System.Xml.Serialization;

namespace TelnoRen.Model.ProgramSettings.Hardware {
    /// <summary>
    /// Pressure shader debug switches, all off by default. The custom levels 5 and blur size 14 are
    /// stored ready for the matching Use flags.
    /// </summary>
    public class COGBoxDebugSettings {
        public COGBoxDebugSettings() {
            DisablePressureShaderColorStep = false;
            DisablePressureShaderBlurStep = false;
            DisablePressureShader = false;

            UseCustomPressureShaderColorLevels = false;
            UseCustomPressureShaderBlurSize = false;

            CustomPressureShaderColorLevels = 5;
            CustomPressureShaderBlurSize = 14;
        }

        public bool DisablePressureShader { get; set; }

        public bool DisablePressureShaderColorStep { get; set; }

        public bool DisablePressureShaderBlurStep { get; set; }

        public bool UseCustomPressureShaderBlurSize { get; set; }

        public bool UseCustomPressureShaderColorLevels { get; set; }

        /// <summary>
        /// These are uint, so negative values cannot be held, and a negative number in the file
        /// cannot be read.
        /// </summary>
        public uint CustomPressureShaderColorLevels { get; set; }

        public uint CustomPressureShaderBlurSize { get; set; }
    }

    /// <summary>
    /// Every switch defaults to off, so a new file runs with no debug behavior.
    /// </summary>
    [Serializable]
    public class DebugSettings : SettingsFile<DebugSettings> {
        private bool _enableDebugViewer;
        private bool _enableTakeBasedHardwareSystem;
        private bool _enableSimulatedHardwareSystem;

        public DebugSettings() {
            COGBoxDebugSettings = new COGBoxDebugSettings();

            LogPerformance = false;
            LogUsageOfOtherApplications = false;
            UseCustomPressurePadFilterForPlayback = false;
            UseLiveCustomPressurePadFilter = false;
            UseLiveCustomPressurePadFilter = false;
            ShowDataBoxDebugInfo = false;
            EnableRawDataboxes = false;
            AlwaysShowPressureBasedCop = false;
            UseRepositoryIntegrityCheck = false;
            UseRepositoryMethodLogging = false;
            EnableDebugViewer = false;
            TestDeviceTakeIndex = 0;
            // Default simulated plate version 15 is set independently of
            // HardwareSettings.SensorPlateVersion.
            SimulatedHardwareSystemSensorPlateVersion = 15;
            UseFakeLaunchMonitorDevices = false;
            DumpNativeExceptions = false;
            DumpManagedExceptions = false;
            EnablePreviewFeatures = false;
            EnableTakeBasedHardwareSystem = false;
            // Created here so GetCustomFilterSettings finds a non-null AreaNoiseFilter2D on a
            // default instance.
            PressurePadMultiplierSettings = new PressurePadMultiplierSettings();
            AreaNoiseFilter2D = new AreaNoiseFilter2DParameters();
        }

        /// <summary>
        /// Plain backing-field accessors with no side effects; the same holds for the two below.
        /// </summary>
        public bool EnableTakeBasedHardwareSystem {
            get => _enableTakeBasedHardwareSystem;
            set => _enableTakeBasedHardwareSystem = value;
        }

        public bool EnableSimulatedHardwareSystem {
            get => _enableSimulatedHardwareSystem;
            set => _enableSimulatedHardwareSystem = value;
        }
        /// <summary>
        /// Controls whether preview features are enabled.
        /// </summary>
        public bool EnablePreviewFeatures { get; set; }

        public bool UseCustomPressurePadFilterForPlayback { get; set; }

        public PressurePadMultiplierSettings PressurePadMultiplierSettings { get; set; }

        public COGBoxDebugSettings COGBoxDebugSettings { get; set; }

        public bool AlwaysShowPressureBasedCop { get; set; }

        public bool UseLiveCustomPressurePadFilter { get; set; }

        public bool EnableDebugViewer {
            get => _enableDebugViewer;
            set => _enableDebugViewer = value;
        }

        /// <summary>
        /// If true, performance information about buffering, capturing etc will be logged to log file.
        /// </summary>
        public bool LogPerformance { get; set; }

        /// <summary>
        /// If true, the software will log launch monitors or cameras we connect to, record their process
        /// id and executable path. (This is to find other applications that these devices are used by that
        /// we have no control over.)
        /// </summary>
        public bool LogUsageOfOtherApplications { get; set; }

        /// <summary>
        /// Whether to show or hide raw data boxes. 
        /// </summary>
        public bool EnableRawDataboxes { get; set; }

        /// <summary>
        /// Used for troubleshooting data box issues
        /// </summary>
        public bool ShowDataBoxDebugInfo { get; set; }

        /// <summary>
        /// If true, Weight-shift studio will perform an integrity check on the database. This is mostly used
        /// to fix a database that has become corrupt.
        /// </summary>
        public bool UseRepositoryIntegrityCheck { get; set; }

        /// <summary>
        /// If true, Weight-shift studio will log when methods on the repository are called. This is to track down
        /// errors that can happen from method calls that are happening in other threads so the code will be racing
        /// each other.
        /// </summary>
        public bool UseRepositoryMethodLogging { get; set; }

        /// <summary>
        /// If true, ScreenCapture will not use PixelFormatVideoConverter
        /// </summary>
        public bool DisablePixelFormatVideoConverter { get; set; }

        /// <summary>
        /// If true, ScreenCapture will log detailed information during PixelFormatVideoConverter.Convert
        /// </summary>
        public bool EnableDetailPixelFormatVideoConverterLogging { get; set; }

        /// <summary>
        /// Used when SimulatedHardwareSystem.EnableTakeBasedSimulation is enabled in Debug settings.
        /// The index of the currently used sensorplate Take num. Incremented to start the next 
        /// sensorplate Take. Corrupt sensorplate Takes are not in the list.
        /// (see SimulatedHardwareSystem.SensorPlateSimulationDataTakes)
        /// </summary>
        public int TestDeviceTakeIndex { get; set; }

        /// <summary>
        /// Used when SimulatedHardwareSystem.EnableTakeBasedSimulation is disabled in Debug settings.
        /// Used to fake a sensor plate connection to allow developers to use
        /// the software without a physical sensorplate.
        /// </summary>
        public int SimulatedHardwareSystemSensorPlateVersion { get; set; }

        /// <summary>
        /// If true, telnoren will create a fake device and report it as being connected. This is
        /// to speed up testing.
        /// </summary>
        public bool UseFakeLaunchMonitorDevices { get; set; }

        /// <summary>
        /// If true, telnoren will create a dump file for each native (unmanaged, c, c++, c#/net) crash that happens.
        /// This will also disable error handling in safehandles.
        /// </summary>
        public bool DumpNativeExceptions { get; set; }

        /// <summary>
        /// If true, telnoren will create a dump file for each managed crash that happens.
        /// </summary>
        public bool DumpManagedExceptions { get; set; }

        /// <summary>
        /// Null means no student is preselected.
        /// </summary>
        public int? PreStartStudentId { get; set; }

        public AreaNoiseFilter2DParameters AreaNoiseFilter2D { get; set; }

        /// <summary>
        /// None returns null, and callers must handle that. The AreaNoiseFilter2D filter needs
        /// AreaNoiseFilter2D to be non-null. Any other value throws, so each new filter type needs
        /// a case here.
        /// </summary>
        public double[] GetCustomFilterSettings(PressureDataFilterType filterType)
            => filterType switch {
                PressureDataFilterType.None => null,
                PressureDataFilterType.AreaNoiseFilter2D => AreaNoiseFilter2D.Parameters,
                _ => throw new NotImplementedException("filterType: " + filterType)
            };


        /// <summary>
        /// Not set in the constructor, so it starts at the enum's zero value.
        /// </summary>
        public PressureDataFilterType FilterType { get; set; }
    }
}

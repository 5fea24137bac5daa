/*
 * Holds the hardware section of the program settings, with each device group as a child object.
 * The constructor fills every section with a default object, so a freshly created settings object
 * has no null sections. SetAutoSave then connects the change events of those children to Save, so
 * a change inside any hooked device writes the whole file; call it after the settings are loaded.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;

using TelnoRen.Model.ProgramSettings.Hardware.Lights;
using TelnoRen.Model.ProgramSettings.Program;

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TelnoRen.Model.ProgramSettings.Hardware {
    [Serializable]
    public class HardwareSettings : SettingsFile<HardwareSettings> {
        private int _sensorPlateVersion;

        public HardwareSettings() {
            LaunchMonitor = new LaunchMonitorSettings();
            AudioTriggerDevice = new AudioTriggerDeviceSettings();
            AudioScreenCaptureDevice = new AudioScreenCaptureDeviceSettings();
            LightingControl = new Lights.LightingControlSettings();
            SensorPlate = new SensorPlateSettings();
            ForcePlates = new List<ForcePlateDeviceSettings>();
            PressurePads = new List<PressurePadDeviceSettings>();
            QualisysTrackManager = new QualisysTrackManagerSettings();
            // The default plate version is read from a SensorPlateVersion19_BalancePlate3s
            // instance, so it follows that type's Version rather than a literal here.
            SensorPlateVersion = new SensorPlateVersion19_BalancePlate3s().Version;
        }

        public QualisysTrackManagerSettings QualisysTrackManager { get; set; }

        /// <summary> Gets or sets the audio schedule for the Audio Trigger. </summary>
        /// <value> The audio schedule. </value>
        public AudioTriggerDeviceSettings AudioTriggerDevice { get; set; }

        /// <summary> Gets or sets the audio schedule for a captured screen recording. </summary>
        /// <value> The audio schedule. </value>
        public AudioScreenCaptureDeviceSettings AudioScreenCaptureDevice { get; set; }

        public LaunchMonitorSettings LaunchMonitor { get; set; }

        public LightingControlSettings LightingControl { get; set; }

        public SensorPlateSettings SensorPlate { get; set; }

        public List<ForcePlateDeviceSettings> ForcePlates { get; set; }

        public List<PressurePadDeviceSettings> PressurePads { get; set; }

        /// <summary>
        /// Kept under the XML element "MotionPlateVersion", so existing files still load even
        /// though the property has another name.
        /// </summary>
        [XmlElement(ElementName = "MotionPlateVersion")]
        public int SensorPlateVersion {
            get => _sensorPlateVersion;
            set => _sensorPlateVersion = value;
        }

        /// <summary>
        /// Hooks only the objects present at the time of the call: lists or list entries replaced
        /// afterwards are not hooked, and calling this twice subscribes Save twice. ForcePlates and
        /// PressurePads must be non-null here, unlike the null-checked sections.
        /// </summary>
        public void SetAutoSave() {
            if (LaunchMonitor != null) {
                LaunchMonitor.SettingsChanged += (Save);
            }

            if (LightingControl != null) {
                LightingControl.HookOnChildrenSettingsChangedEvents();
                LightingControl.SettingsChanged += (Save);
            }

            // ForcePlateDeviceSettings raises SettingsChanged when IsEnabled actually changes or
            // when its NI9237 settings report a change, so either one triggers a Save.
            foreach (ForcePlateDeviceSettings fp in ForcePlates) {
                fp.SettingsChanged += (Save);
            }

            foreach (PressurePadDeviceSettings pp in PressurePads) {
                pp.SettingsChanged += (Save);
            }
            if (SensorPlate != null) {
                // RequestsSave uses a (sender, e) signature, so Save is wrapped in a lambda; that
                // handler cannot be removed later.
                SensorPlate.RequestsSave += (sender, e) => Save();
            }
        }
    }
}

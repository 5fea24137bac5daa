/*
 * Builds the hardware data container and one data manager per device kind. The public constructor
 * checks whether the code is running inside a XAML designer. In the designer, HardwareData gets
 * only the motion plate version; otherwise it also gets the force plate and pressure pad sample
 * rates and the force plate ring buffer time from the settings singleton. In both cases Data is
 * assigned before ManagerCollection is created, and each manager receives this model as its
 * parent.
 */
using System;
using System.ComponentModel;
using System.Windows;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Data.Hardware
{
    public class HardwareDataModel : IDisposable, IHardwareDataModel
    {
        public HardwareDataModel()
            : this(InDesignMode)
        {
        }

        /// <summary>
        /// Data is assigned before Managers in both branches, so it is already set when each
        /// manager constructor receives this instance.
        /// </summary>
        private HardwareDataModel(bool dummy)
        {
            if (dummy)
            {
                Data = new HardwareData(SettingsModel.Instance.Hardware.MotionPlateVersion);
                Managers = new ManagerCollection(this);
            }
            else
            {
                Data = new HardwareData(SettingsModel.Instance.Hardware.MotionPlateVersion,
                    SettingsModel.Instance.Hardware.ForcePlate.SampleRate,
                    SettingsModel.Instance.Hardware.PressurePad.SampleRate,
                    SettingsModel.Instance.Hardware.ForcePlate.RingBufferTime);
            
                Managers = new ManagerCollection(this);
            }
        }

        /// <summary>
        /// Reads the default value of the IsInDesignMode dependency property's metadata for
        /// DependencyObject, which a designer host sets to true and which stays false at run time.
        /// </summary>
        private static bool InDesignMode
        {
            get
            {
                return (bool)DependencyPropertyDescriptor.FromProperty(
                    DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject)).Metadata.DefaultValue;
            }
        }

        public ManagerCollection Managers { get; private set; }

        public IHardwareData Data { get; private set; }

        public void Dispose()
        {
        }

        /// <summary>
        /// Creates five managers, covering force plate, launch monitor, video capture, audio
        /// trigger and pressure pad, each given the owning model.
        /// </summary>
        public class ManagerCollection
        {
            public ManagerCollection(HardwareDataModel parent)
            {
                ForcePlate = new ForcePlate.ForcePlateDataManager(parent);
                LaunchMonitor = new LaunchMonitor.LaunchMonitorDataManager(parent);
                VideoCapture = new Video.VideoCaptureDataManager(parent);
                AudioTriggerDevice = new MicMonitor.AudioDeviceDataManager(parent);
                PressurePad = new Tactilus.PressureDataManager(parent);
            }

            public ForcePlate.ForcePlateDataManager ForcePlate { get; private set; }
            public LaunchMonitor.LaunchMonitorDataManager LaunchMonitor { get; private set; }
            public Video.VideoCaptureDataManager VideoCapture { get; private set; }
            public MicMonitor.AudioDeviceDataManager AudioTriggerDevice { get; private set; }
            public Tactilus.PressureDataManager PressurePad { get; private set; }
        }
    }
}

/*
 * Gives design-time data for the DirectShow camera configuration panel and its nested pieces:
 * crossbar ports, the video decoder settings and the ProcAmp image adjustments. The top-level
 * class switches on the capabilities that show half resolution, media type, interlace override and
 * crossbar controls. It also builds one crossbar port for input and one for output, and creates
 * the ProcAmp and decoder child models. The nested classes fill their settings entries with sample
 * values. Update and SetAutoUpdate do nothing, so nothing refreshes from a device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class CameraSettingsEntryDirectShowConfigDesignVM : ICameraSettingsEntryDirectShowConfigVM
    {
        /// <summary>
        /// CanConfigureVideoSource and CanConfigureVideoSourcePin are not set, so they stay false.
        /// Their commands, like ConfigureVideoCrossbarCommand, stay null.
        /// </summary>
        public CameraSettingsEntryDirectShowConfigDesignVM()
        {
            CanUseHalfResolution = true;
            CanSetMediaType = true;
            CanOverrideInterlacedMode = true;
            CanConfigureVideoCrossbar = true;
            // Each list gets its own single CrossbarPortDesignVM instance. First() below depends
            // on each list having at least one element and would throw on an empty list.
            CrossbarInputsList = new List<ICrossbarPortVM>(){new CrossbarPortDesignVM()};
            CrossbarOutputsList = new List<ICrossbarPortVM>(){new CrossbarPortDesignVM()};
            CrossbarInput = CrossbarInputsList.First();
            CrossbarOutput = CrossbarOutputsList.First();


            ProcAmpVM = new CameraConfigSettingsDirectshowProcAmpDesignVM();
            VideoDecoderVM = new CameraConfigSettingsDirectshowVideoDecoderDesignVM();
        }

        public bool CanUseHalfResolution { get; private set; }
        public bool UseHalfResolution { get; set; }
        public bool SetMediaType { get; set; }
        public bool CanSetMediaType { get; private set; }
        public bool CanConfigureVideoSource { get; private set; }
        public bool CanConfigureVideoSourcePin { get; private set; }
        public bool CanConfigureVideoCrossbar { get; private set; }
        public System.Windows.Input.ICommand ConfigureVideoSourceCommand { get; private set; }

        public System.Windows.Input.ICommand ConfigureVideoSourcePinCommand { get; private set; }

        public System.Windows.Input.ICommand ConfigureVideoCrossbarCommand { get; private set; }

        public bool CanOverrideInterlacedMode { get; private set; }

        /// <summary>
        /// Both availability flags are constant true, whatever ProcAmpVM and VideoDecoderVM hold.
        /// </summary>
        public bool IsProcAmpAvailable { get { return true; } }
        public bool IsVideoDecoderAvailable { get { return true; } }

        /// <summary>
        /// MediaTypes is never assigned and stays null. SelectedMediaType stays
        /// default(KeyValuePair), that is key 0 with a null value.
        /// </summary>
        public Dictionary<int, MediaTypeDS> MediaTypes { get; private set; }

        public KeyValuePair<int, MediaTypeDS> SelectedMediaType { get; set; }

        public VideoInterlacedMode VideoInterlacedMode { get; set; }

        public List<ICrossbarPortVM> CrossbarInputsList { get; private set; }
        public ICrossbarPortVM CrossbarInput { get; set; }
        public List<ICrossbarPortVM> CrossbarOutputsList { get; private set; }
        public ICrossbarPortVM CrossbarOutput { get; set; }

        public ICameraConfigSettingsDirectshowProcAmpVM ProcAmpVM { get; set; }

        public ICameraConfigSettingsDirectshowVideoDecoderVM VideoDecoderVM { get; set; }

        public void Update()
        {
            
        }

        public void SetAutoUpdate(bool autoUpdate, Action updateCallback)
        {
            
        }
    }


    public class CameraConfigSettingsDirectshowVideoDecoderDesignVM : ICameraConfigSettingsDirectshowVideoDecoderVM
    {
        public CameraConfigSettingsDirectshowVideoDecoderDesignVM()
        {
            // The selected format is taken from the list itself, so Value is "PAL_B", the first of
            // the two entries. This keeps the selection inside AvailableValues.
            TVFormat = new SettingsEntryListValueVM<string>();
            TVFormat.AvailableValues = new ReadOnlyCollection<string>(new List<string>(){"PAL_B", "NTSC_M"});
            TVFormat.Value = TVFormat.AvailableValues.First();
            VCRInput = new SettingsEntryBoolValueVM();
            SignalDetected = new SettingsEntryBoolValueVM(){Value = true};
            // Only Value is set to 625. Min and Max keep the defaults of
            // SettingsEntryMinMaxValueVM<int>.
            LinesDetected = new SettingsEntryMinMaxValueVM<int>(){Value = 625};
            // Enabled is set to false for this entry alone. The other entries keep whatever
            // defaults their constructors give.
            OutputEnable = new SettingsEntryBoolValueVM(){Enabled = false};
        }


        public void Update(bool update = false)
        {
        }

        /// <summary>
        /// Unlike its sibling entries, TVFormat has a public setter, so callers can replace the
        /// whole entry object.
        /// </summary>
        public SettingsEntryListValueVM<string> TVFormat { get; set; }
        public SettingsEntryBoolValueVM VCRInput { get; private set; }
        public SettingsEntryBoolValueVM OutputEnable { get; private set; }
        public SettingsEntryBoolValueVM SignalDetected { get; private set; }
        public SettingsEntryMinMaxValueVM<int> LinesDetected { get; private set; }
    }



    public class CameraConfigSettingsDirectshowProcAmpDesignVM : ICameraConfigSettingsDirectshowProcAmpVM
    {
         /// <summary>
         /// Creates nine separate setting instances, one per ProcAmp property, so changing one
         /// control does not affect another. Each one keeps the default Value and Auto entries.
         /// </summary>
         public CameraConfigSettingsDirectshowProcAmpDesignVM()
         {
             Brightness = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
             Contrast = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
             Hue = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
             Saturation = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
             Sharpness = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
             Gamma = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
             WhiteBalance = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
             BacklightCompensation = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
             Gain = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
         }

        public void Update(bool update = false)
        {
        }

        /// <summary>
        /// Never assigned, so it stays null.
        /// </summary>
        public ICommand RestoreDefaultsCommand { get; private set; }

        public ICameraConfigSettingsDirectshowProcAmpSettingVM Brightness { get; private set; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Contrast { get; private set; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Hue { get; private set; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Saturation { get; private set; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Sharpness { get; private set; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Gamma { get; private set; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM WhiteBalance { get; private set; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM BacklightCompensation { get; private set; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Gain { get; private set; }
    }

    public class CameraConfigSettingsDirectshowProcAmpSettingDesignVM : ICameraConfigSettingsDirectshowProcAmpSettingVM
    {
        /// <summary>
        /// Name is not set here, so it stays null, and Enabled stays false.
        /// </summary>
        public CameraConfigSettingsDirectshowProcAmpSettingDesignVM()
        {
            Value = new SettingsEntryMinMaxValueVM<int>();
            Auto = new SettingsEntryBoolValueVM();
        }

        public string Name { get; private set; }

        public SettingsEntryMinMaxValueVM<int> Value { get; private set; }

        public bool Enabled { get; set; }

        public SettingsEntryBoolValueVM Auto { get; private set; }
    }

    public class CrossbarPortDesignVM : ICrossbarPortVM
    {
        public CrossbarPortDesignVM()
        {
            // Every port created shows "Composite", and PinIndex is left at 0.
            PhysicalConnector = "Composite";
        }

        public string PhysicalConnector { get; set; }

        public int PinIndex { get; set; }
    }
}

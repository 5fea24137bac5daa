/*
 * Supplies inert view models for the DirectShow camera-control settings, filled with fixed sample
 * data and methods that do nothing. The outer class builds one setting object for each of
 * exposure, focus, iris, pan, roll, tilt and zoom. The per-setting class wraps a long value entry
 * and passes itself to that entry as its change handler, but its ValueChanged ignores every call.
 * No state is shared between the settings, and no call order matters.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CameraConfigSettingsDirectshowCameraControlDesignVM : ICameraConfigSettingsDirectshowCameraControlVM
    {
        public CameraConfigSettingsDirectshowCameraControlDesignVM()
        {
            // Each axis gets its own instance, so a change to one entry cannot show up under
            // another axis.
            Exposure = new CameraConfigSettingsDirectshowCameraControlSettingDesignVM();
            Focus = new CameraConfigSettingsDirectshowCameraControlSettingDesignVM();
            Iris = new CameraConfigSettingsDirectshowCameraControlSettingDesignVM();
            Pan = new CameraConfigSettingsDirectshowCameraControlSettingDesignVM();
            Roll = new CameraConfigSettingsDirectshowCameraControlSettingDesignVM();
            Tilt = new CameraConfigSettingsDirectshowCameraControlSettingDesignVM();
            Zoom = new CameraConfigSettingsDirectshowCameraControlSettingDesignVM();
        }

        /// <summary>
        /// Completes at once whatever the flag is, because there is nothing to reload.
        /// </summary>
        public Task UpdateAsync(bool update = false)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Never assigned, so it stays null.
        /// </summary>
        public ICommand RestoreDefaultsCommand { get; private set; }

        public ICameraConfigSettingsDirectshowCameraControlSettingVM Exposure { get; }
        public ICameraConfigSettingsDirectshowCameraControlSettingVM Focus { get; }
        public ICameraConfigSettingsDirectshowCameraControlSettingVM Iris { get; }
        public ICameraConfigSettingsDirectshowCameraControlSettingVM Pan { get; }
        public ICameraConfigSettingsDirectshowCameraControlSettingVM Roll { get; }
        public ICameraConfigSettingsDirectshowCameraControlSettingVM Tilt { get; }
        public ICameraConfigSettingsDirectshowCameraControlSettingVM Zoom { get; }
    }

    public sealed class CameraConfigSettingsDirectshowCameraControlSettingDesignVM : ICameraConfigSettingsDirectshowCameraControlSettingVM, IHandleValueChangedHandler<long, MelraLin.Video.DirectShow.Graph.DirectshowSettingInt>
    {
        public CameraConfigSettingsDirectshowCameraControlSettingDesignVM()
        {
            Name = "Design test";

            // The entry starts at 0. It receives this object as the handler, tagged with
            // DirectshowSettingInt.
            Value = new SettingsEntryLongVM<MelraLin.Video.DirectShow.Graph.DirectshowSettingInt>(this, 0);

            // The `default` literal passes the default value of the constructor parameter's type.
            Auto = new SettingsEntryBoolVM<MelraLin.Video.DirectShow.Graph.DirectshowSettingMode>(default);
        }


        public string Name { get; }

        public SettingsEntryLongVM Value { get; }


        public bool Enabled { get; set; }

        public SettingsEntryBoolVM Auto { get; }
        
        /// <summary>
        /// Empty, so any change reported by Value is dropped.
        /// </summary>
        public void ValueChanged(long value, MelraLin.Video.DirectShow.Graph.DirectshowSettingInt tag, bool updating)
        {
            
        }
    }
}

/*
 * Builds a sample DirectShow device configuration. It turns on four capability flags, creates
 * single-item crossbar input and output lists with each selection pointing at that item, and
 * attaches the design child view models for proc amp, camera control and video decoder. All three
 * availability flags are constants that return true. UpdateAsync, SetAutoUpdate and Dispose do
 * nothing. MediaTypes, the configure commands and the two video-source flags are never assigned,
 * so they stay null or false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CameraSettingsEntryDirectShowConfigDesignVM : ICameraSettingsEntryDirectShowConfigVM
    {
        public CameraSettingsEntryDirectShowConfigDesignVM()
        {
            // These properties are get-only, so the constructor is the only place they can be set.
            CanUseHalfResolution = true;
            CanSetMediaType = true;
            CanOverrideInterlacedMode = true;
            CanConfigureVideoCrossbar = true;

            CrossbarInputsList = new List<ICrossbarPortVM>
            {
                new CrossbarPortDesignVM()
            };

            CrossbarOutputsList = new List<ICrossbarPortVM>
            {
                new CrossbarPortDesignVM()
            };

            // The selected port is the same object that sits in the list, so an equality check
            // against the list finds it. First() is safe because each list holds exactly one port.
            CrossbarInput = CrossbarInputsList.First();
            CrossbarOutput = CrossbarOutputsList.First();

            // Each child is a new instance of the matching design class from the other files.
            ProcAmpVM = new CameraConfigSettingsDirectshowProcAmpDesignVM();
            CameraControlVM = new CameraConfigSettingsDirectshowCameraControlDesignVM();
            VideoDecoderVM = new CameraConfigSettingsDirectshowVideoDecoderDesignVM();
        }

        public bool CanUseHalfResolution { get; }

        public bool UseHalfResolution { get; set; }

        public bool UseTimeStampManually { get; set; }

        public bool SetMediaType { get; set; }

        public bool CanSetMediaType { get; }

        /// <summary>
        /// Never set, so it reads false, as does CanConfigureVideoSourcePin below.
        /// </summary>
        public bool CanConfigureVideoSource { get; private set; }

        public bool CanConfigureVideoSourcePin { get; private set; }

        public bool CanConfigureVideoCrossbar { get; }

        /// <summary>
        /// None of the three commands is assigned, so each stays null.
        /// </summary>
        public ICommand ConfigureVideoSourceCommand { get; private set; }
        public ICommand ConfigureVideoSourcePinCommand { get; private set; }
        public ICommand ConfigureVideoCrossbarCommand { get; private set; }

        public bool CanOverrideInterlacedMode { get; }

        public bool IsProcAmpAvailable => true;

        public bool IsVideoDecoderAvailable => true;

        public bool IsCameraControlAvailable => true;

        /// <summary>
        /// Left null. SelectedMediaType stays default(KeyValuePair&lt;int, MediaTypeDS&gt;), whose
        /// key is 0.
        /// </summary>
        public IDictionary<int, MediaTypeDS> MediaTypes { get; private set; }

        public KeyValuePair<int, MediaTypeDS> SelectedMediaType { get; set; }

        public VideoInterlacedMode VideoInterlacedMode { get; set; }

        public List<ICrossbarPortVM> CrossbarInputsList { get; }

        public ICrossbarPortVM CrossbarInput { get; set; }

        public List<ICrossbarPortVM> CrossbarOutputsList { get; }

        public ICrossbarPortVM CrossbarOutput { get; set; }

        public ICameraConfigSettingsDirectshowProcAmpVM ProcAmpVM { get; set; }

        public ICameraConfigSettingsDirectshowCameraControlVM CameraControlVM { get; set; }

        public ICameraConfigSettingsDirectshowVideoDecoderVM VideoDecoderVM { get; set; }

        /// <summary>
        /// Returns a task that has already completed, so callers awaiting it continue at once.
        /// </summary>
        public Task UpdateAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ignores the flag.
        /// </summary>
        public void SetAutoUpdate(bool autoUpdate)
        {
            
        }

        /// <summary>
        /// Holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {
           
        }
    }
}

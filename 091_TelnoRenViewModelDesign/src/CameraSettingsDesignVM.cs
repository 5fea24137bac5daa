/*
 * Design-time camera settings view model that fills itself with fixed and random sample data in
 * its constructor. The constructor builds a camera list, wraps it read-only in VideoSources, and
 * sets the counts, messages and flags to non-default values. After construction nothing changes
 * that data. Dispose and CloseAllCamerasAsync return at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using System.Collections.Generic;

namespace TelnoRen.ViewModel.Design
{
    public class CameraSettingsDesignVM : ReactiveObject, ICameraSettingsVM
    {
        /// <summary>
        /// Every property the view reads gets its value here, because the getter-only properties
        /// can only be assigned in the constructor.
        /// </summary>
        public CameraSettingsDesignVM()
        {
            #region Create camera list

            // Three fixed entries cover an unset Pitcher angle and two set Catcher angles, with
            // the constructor flag false, false and then true.
            var cameras = new ObservableCollection<IVideoDeviceVM>
            {
                new VideoDeviceDesignVM(false)
                {
                    CameraAngle = CameraAngleEnum.Pitcher,
                    CanBeEnabled = true,
                    IsCameraAngleSet = false,
                },
                new VideoDeviceDesignVM(false)
                {
                    CameraAngle = CameraAngleEnum.Catcher,
                    CanBeEnabled = true,
                    IsCameraAngleSet = true,
                },
                new VideoDeviceDesignVM(true)
                {
                    CameraAngle = CameraAngleEnum.Catcher,
                    CanBeEnabled = true,
                    IsCameraAngleSet = true,
                }
            };


            // Ten more entries vary their flags by index. For example, i = 0 gives constructor
            // flag true, IsConnected false, IsEnabled false and CanBeEnabled false. i = 4 gives
            // flag false, connected true, enabled true and CanBeEnabled false.
            for (var i = 0; i < 10; i++)
            {
                cameras.Add(new VideoDeviceDesignVM(i%3 == 0)
                {
                    CameraAngle = EnumExtensions.GetValues<CameraAngleEnum>().GetRandomElement(),
                    IsCameraAngleSet = true,
                    VideoSource =
                        new VideoSourceHalcon
                        {
                            Name = "Canon DV " + i,
                            IsConnected = (i%5 != 0),
                            IsEnabled = (i%3 != 0),
                            CanBeEnabled = (i%4 != 0),
                        }
                });
            }

            #endregion

            // The read-only wrapper reflects later changes to cameras. Callers cannot add or
            // remove items through VideoSources.
            VideoSources = new ReadOnlyObservableCollection<IVideoDeviceVM>(cameras);

            // The sample holds more cameras than these counts allow.
            LicensedCameras = 3;
            EnabledCameras = 2;
            Errors = @"Test error. Please install a newer version of the IDS uEye SDK, download the latest version from http://downloads.vendor.example";
            Warnings = "Test warning";

            // Both flags are set to true so that the error and warning texts above are shown
            // together.
            HasErrors = true;
            HasWarnings = true;
        }

        #region ICameraSettingsVM Members

        /// <summary>
        /// List of available video sources.
        /// </summary>
        public ReadOnlyObservableCollection<IVideoDeviceVM> VideoSources { get; }

        /// <summary>
        /// True if there are no cameras available.
        /// </summary>
        public bool NoCamerasAvailable { get; set; }

        /// <summary>
        /// Number of cameras allowed by the license.
        /// </summary>
        public int LicensedCameras { get; }

        /// <summary>
        /// Number of enabled cameras.
        /// </summary>
        public int EnabledCameras { get; set; }

#pragma warning disable CS0067 // The event is never used
        /// <summary>
        /// Nothing in this class raises this event.
        /// </summary>
        public event Action<IVideoDeviceConfigDialogVM> ShowConfigDialog;
#pragma warning restore CS0067 // The event is never used

        public void Dispose() { }

        /// <summary>
        /// List of camera errors.
        /// </summary>
        public string Errors { get; }

        /// <summary>
        /// List of camera warnings.
        /// </summary>
        public string Warnings { get; }

        /// <summary>
        /// True is there are camera errors.
        /// </summary>
        public bool HasErrors { get; }

        /// <summary>
        /// True if there are camera warnings.
        /// </summary>
        public bool HasWarnings { get; }

        /// <summary>
        /// Returns a task that has already completed, so an awaiting caller goes on at once.
        /// </summary>
        public Task CloseAllCamerasAsync()
        {
            return Task.CompletedTask;
        }

        #endregion
    }


    /// <summary>
    /// CollectGCCommand is never assigned here and stays null unless a caller sets it.
    /// </summary>
    public class DebugProfilingDesignVM : TelnoRen.ViewModel.Interfaces.DebugViewer.IDebugProfilingVM
    {
        public System.Windows.Input.ICommand CollectGCCommand { get; set; }
    }
}

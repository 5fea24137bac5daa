/*
 * Design-time camera list that builds eleven fake camera entries and wraps them in the default
 * collection view, sorted by name. It selects the first entry added. The licensing and counting
 * properties keep their default values, and the events are never raised.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.ComponentModel;
using System.Linq;
using TelnoRen.Common;
using TelnoRen.Utilities.Extensions;
using System.Windows;
namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class CameraSettingsDesignVM : ICameraSettingsVM
    {
        public CameraSettingsDesignVM()
        {
            VideoPreviewList = new ObservableCollection<ICameraSettingsEntryVM>();

            // SelectedCamera later takes this entry, because First reads the underlying list and
            // not the sorted view.
            VideoPreviewList.Add(new CameraSettingsEntryDesignVM { Name = "Canon DV 0", CameraAngle = CameraAngleEnum.DownTheLine, IsPrimary = true, IsConnected = true, IsEnabled = false, IsAvailable = true, IsCameraAngleSet = false });

            // Modulo patterns vary the flags by index. For i = 3, IsConnected is true (3 % 5 !=
            // 0), IsEnabled is false (3 % 3 == 0) and IsAvailable is true. Index 0 is
            // disconnected, disabled and unavailable, with no angle set. The angle is a random
            // enum value.
            for (int i = 0; i < 10; i++)
                VideoPreviewList.Add(new CameraSettingsEntryDesignVM { Name = "Canon DV " + i, CameraAngle = EnumExtensions.ConvertEnumToList<CameraAngleEnum>().GetRandomElement(), IsPrimary = true, IsConnected = i % 5 != 0, IsEnabled = i % 3 != 0, IsAvailable = i % 4 != 0, IsCameraAngleSet = i != 0 });

            SortedVideoPreviewList = CollectionViewSource.GetDefaultView(VideoPreviewList);
            // Ascending string order puts the two entries named Canon DV 0 first, then 1 through
            // 9.
            SortedVideoPreviewList.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

            SelectedCamera = VideoPreviewList.First();
        }

        public ObservableCollection<ICameraSettingsEntryVM> VideoPreviewList { get; private set; }
        public ICameraSettingsEntryVM SelectedCamera { get; set; }
        public bool ViewActive { get; set; }
        public ICollectionView SortedVideoPreviewList { get; private set; }
        public bool NoCamerasAvailable { get; set; }
        public bool IsLicensedHighSpeed { get; private set; }
        public bool IsNotLicensedHighSpeed { get; private set; }
        public int LicensedCameras { get; private set; }
        public int EnabledCameras { get; set; }

        public bool AdvancedDialogLoaded { get; set; }
        public event Action<bool> AdvancedCameraSettingsDialogLoadedChanged;
        public event Action<ICameraSettingsEntryVM, FrameworkElement> ShowAdvancedConfigDialog;
        public void Dispose() { }
    }
}

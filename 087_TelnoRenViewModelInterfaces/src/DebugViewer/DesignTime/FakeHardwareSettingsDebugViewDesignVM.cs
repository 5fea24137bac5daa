using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
namespace TelnoRen.ViewModel.Interfaces.DebugViewer.DesignTime
{
    public class FakeHardwareSettingsDebugViewDesignVM : ViewModelBase, IFakeHardwareSettingsDebugViewVM
    {
        public FakeHardwareSettingsDebugViewDesignVM()
        {
            // The UNC paths are only display data here. Nothing in this class opens or checks
            // them.
            Takes = new ObservableCollection<ITakeDrivenDeviceVM>()
            {
                new TakeDrivenDeviceVM("MP4 - No person on top", @"\\fileserver.example\Developers\Takes\Fake device takes\MP4 - No one standing on top.take"),
                new TakeDrivenDeviceVM("MP4 - Standing still", @"\\fileserver.example\Developers\Takes\Fake device takes\MP4 - Standing still.take"),
                new TakeDrivenDeviceVM("MP4 - Golf swing (Alex)", @"\\fileserver.example\Developers\Takes\Fake device takes\MP4 - Golf swing - Alex Sample - 13.01.2012 - 4541.take"),

            };

            // Preselects the first take. FirstOrDefault gives null if the list is emptied, so the
            // view must cope with no selection.
            SelectedTake = Takes.FirstOrDefault();
        }

        public ObservableCollection<ITakeDrivenDeviceVM> Takes { get; private set; }

        public ITakeDrivenDeviceVM SelectedTake { get; set; }

        /// <summary>
        /// None of these commands is assigned, so bound buttons get a null command in the designer.
        /// </summary>
        public ICommand BrowseForcePlateTakeCommand { get; private set; }
        public ICommand TrigGaldaRioShotCommand { get; private set; }
        public ICommand TrigBriteTixShotCommand { get; private set; }
    }
}

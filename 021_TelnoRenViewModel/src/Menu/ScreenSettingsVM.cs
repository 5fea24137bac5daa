/*
 * Backs the screen settings panel: the feedback (student) screen switch, the full-screen switch
 * and the monitor index for the feedback screen. The student screen switch and the monitor index
 * are saved to GeneralSettings on each set. The full-screen switch only raises FullScreenEvent.
 * Turning the student screen on requires a full license, and the checkbox additionally requires
 * more than one attached monitor.
 */
using System.Linq;
using System.Windows.Forms;
using TelnoRen.Common.Commands;
using TelnoRen.Common.Extensions;
using TelnoRen.ViewModel;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Licensing;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Menu
{
    public class ScreenSettingsVM : ViewModelBase
    {
        private readonly GeneralSettings _settings;
        private readonly LicenseService _licenseService;

        public ScreenSettingsVM(GeneralSettings settings, LicenseService licenseService)
        {
            _settings = settings;
            _licenseService = licenseService;
            ShowStudentScreenHeader = "Show Feedback Screen on:";
            SettingsGeneralScreenHeader = "General screen settings";
            StudentScreenText = "You can only show the Feedback Screen if two or more monitors are connected";
            // These assignments run through the setters. Under a full license the student screen
            // value is saved and StudentScreenEvent is raised; otherwise the value is dropped and
            // the field stays false. The monitor index is saved again through its setter. No
            // listener can be attached yet, so neither event reaches a handler here.
            StudentScreenEnabled = _settings.UseStudentScreen;
            FullScreenEnabled = _settings.UseFullScreen;
            StudentScreenMonitor = _settings.StudentScreenMonitor;
        }

        private string _generalScreenSettingsHeader;
        private DelegateCommand _identifyDisplaysCommand;
        private bool _fullScreenEnabledCheckBox;
        private string _showStudentScreenHeader;
        private int _studentScreenMonitor;
        private string _studentScreenText;
        private bool _studentScreenEnabled;

        public ICommand IdentifyDisplaysCommand
        {
            get { return _identifyDisplaysCommand ?? (_identifyDisplaysCommand = new DelegateCommand(IdentifyDisplays, CanIdentifyDisplays)); }
        }

        /// <summary>
        /// Computed on each read from Screen.AllScreens. No PropertyChanged is raised for it, so a
        /// monitor attached while the panel is open appears only when the view reads the property
        /// again.
        /// </summary>
        public bool EnableStudentScreenCheckBox
        {
            get { 
                return _licenseService.LicenseInformation.Type == LicenseType.FullLicense
                    && Screen.AllScreens.Count() > 1;
            }
        }

        public bool StudentScreenEnabled
        {
            get { return _studentScreenEnabled; }
            set
            {
                // Without a full license the set is ignored entirely: there is no field change,
                // save, event or notification.
                if (_licenseService != null && _licenseService.LicenseInformation.Type == LicenseType.FullLicense)
                {
                    _studentScreenEnabled = value;
                    _settings.UseStudentScreen = value;
                    _settings.Save();
                    OnStudentScreenEvent(value);
                    OnPropertyChanged("StudentScreenEnabled");
                }
            }
        }

        public bool FullScreenEnabled
        {
            get { return _fullScreenEnabledCheckBox; }
            set 
            { 
                // The value is only kept in the field and announced through FullScreenEvent;
                // GeneralSettings.UseFullScreen is not written here.
                _fullScreenEnabledCheckBox = value;
                OnFullScreenEvent(value);
                OnPropertyChanged("FullScreenEnabled");
            }
        }

        public int StudentScreenMonitor
        {
            get { return _studentScreenMonitor; }
            set 
            { 
                _studentScreenMonitor = value;
                _settings.StudentScreenMonitor = value;
                _settings.Save();
                OnPropertyChanged("StudentScreenMonitor");
            }
        }

        public string SettingsGeneralScreenHeader
        {
            get { return _generalScreenSettingsHeader; }
            set
            {
                _generalScreenSettingsHeader = value;
                OnPropertyChanged("SettingsGeneralScreenHeader");
            }
        }

        public string ShowStudentScreenHeader
        {
            get { return _showStudentScreenHeader; }
            set
            {
                _showStudentScreenHeader = value;
                OnPropertyChanged("ShowStudentScreenHeader");
            }
        }
        public string StudentScreenText
        {
            get { return _studentScreenText; }
            set
            {
                _studentScreenText = value;
                OnPropertyChanged("StudentScreenText");
            }
        }

        public event GeneralSettingsVM.FullScreen FullScreenEvent;
        public event GeneralSettingsVM.StudentScreen StudentScreenEvent;

        private void OnStudentScreenEvent(bool value)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null reference.
            GeneralSettingsVM.StudentScreen handler = StudentScreenEvent;
            if (handler != null) handler(value);
        }
        private void OnFullScreenEvent(bool value)
        {
            GeneralSettingsVM.FullScreen handler = FullScreenEvent;
            if (handler != null) handler(value);
        }

        private bool CanIdentifyDisplays()
        {
            // The command is available only while the saved settings use a student screen.
            return _settings.UseStudentScreen;
        }

        private void IdentifyDisplays()
        {
        }

    }
}

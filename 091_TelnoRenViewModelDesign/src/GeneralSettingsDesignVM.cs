/*
 * Design-time general settings view model with fixed sample values. The constructor turns on sound
 * and both DirectX options, picks the metric unit system, and creates design-time sub view models
 * for mail, branding and login settings. It then builds three unit choice lists and selects the
 * first entry of each. Database texts are fixed strings. Every command returns null.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using TelnoRen.Common;
using TelnoRen.ViewModel.Interfaces;
using ReactiveUI;
using Program = TelnoRen.Model.ProgramSettings.Program;

namespace TelnoRen.ViewModel.Design
{
    public class GeneralSettingsDesignVM : ReactiveObject, IGeneralSettingsVM
    {
        public GeneralSettingsDesignVM()
        {
            // UnitSystem is a plain property separate from SelectedUnitSystem. Both start out
            // metric here, but setting one does not update the other.
            UseSounds = true;
            UseDxRendering = true;
            UseDxEncoding = true;
            UnitSystem = UnitSystemType.Metric;
            GoogleSettings = new OAuthLoginAndProfileInfoDesignVM();
            MailSettings = new MailSettingsDesignVM();
            LessonBrandingSettings = new LessonBrandingSettingsDesignVM();

            // The lists must be built before the selections below, because those selections read
            // the first entry of each list.
            UnitSystemsList = new ObservableCollection<TextItemVM<UnitSystemType>>(new[]
            {
                new TextItemVM<UnitSystemType>(UnitSystemType.Metric, "Metric (m, km/h)"),
                new TextItemVM<UnitSystemType>(UnitSystemType.Imperial, "Imperial (yd, mph)")
            });

            // Each entry pairs an enum value with the label shown for it.
            LaunchMonitorSpeedUnitsList = new ObservableCollection<TextItemVM<Program.LaunchMonitorSpeedUnit>>(new[]
            {
                new TextItemVM<Program.LaunchMonitorSpeedUnit>(Program.LaunchMonitorSpeedUnit.Kmh, "Kilometers per hour (km/h)"),
                new TextItemVM<Program.LaunchMonitorSpeedUnit>(Program.LaunchMonitorSpeedUnit.Mph, "Miles per hour (mph)"),
            });

            LaunchMonitorDistanceUnitsList = new ObservableCollection<TextItemVM<Program.LaunchMonitorDistanceUnit>>(new[]
            {
                new TextItemVM<Program.LaunchMonitorDistanceUnit>(Program.LaunchMonitorDistanceUnit.Cm, "Meters (m) or centimeters (cm)"),
                new TextItemVM<Program.LaunchMonitorDistanceUnit>(Program.LaunchMonitorDistanceUnit.Ft, "Yards (yd) or feet (ft)"),
            });

            // First() returns Metric, Meters or centimeters, and Kilometers per hour. Together
            // these match the metric UnitSystem set above.
            SelectedUnitSystem = UnitSystemsList.First();
            SelectedLaunchMonitorDistanceUnit = LaunchMonitorDistanceUnitsList.First();
            SelectedLaunchMonitorSpeedUnit = LaunchMonitorSpeedUnitsList.First();
        }

        #region IGeneralSettings Member

        public bool AllowBetaVersions { get; set; }
        public bool RestoreSessionOnStartup { get; set; }

        /// <summary>
        /// Fixed sample path shown in the designer.
        /// </summary>
        public string DatabaseLocationText => "Path: C:\\ProgramData\\TelnoRen\\database";

        /// <summary>
        /// A null command leaves any control bound to it with nothing to run.
        /// </summary>
        public ICommand DatabaseMoveCommand => null;

        /// <summary>
        /// Fixed sample size text. No disk is read.
        /// </summary>
        public string DatabaseSizeAndFreeSpaceText => "Size: 250 GB (53 GB remaining)";
        public string FacilityName { get; set; }
	    public string State { get; set; }
        public IVideoEncoderSettingsVM VideoEncoderSettingsVM { get; set; }
        public bool UseCaptureQuickBuffering { get; set; }

        public ObservableCollection<TextItemVM<Program.LaunchMonitorDistanceUnit>> LaunchMonitorDistanceUnitsList { get; }
        public ObservableCollection<TextItemVM<Program.LaunchMonitorSpeedUnit>> LaunchMonitorSpeedUnitsList { get; }
        public ILessonBrandingSettingsVM LessonBrandingSettings { get; set; }

		public IMailSettingsVM MailSettings { get; }
        public TextItemVM<Program.LaunchMonitorDistanceUnit> SelectedLaunchMonitorDistanceUnit { get; set; }
        public TextItemVM<Program.LaunchMonitorSpeedUnit> SelectedLaunchMonitorSpeedUnit { get; set; }
        public TextItemVM<UnitSystemType> SelectedUnitSystem { get; set; }
        /// <summary>
        /// Stays false unless set, as do the other flags that the constructor leaves alone.
        /// </summary>
        public bool ShowLaunchMonitorUnits { get; set; }

        /// <summary>
        /// The license and update commands return null in the same way as the database move
        /// command.
        /// </summary>
        public ICommand ShowLicenseConfigCommand => null;

        public ICommand CheckUpdatesCommand => null;

        public UnitSystemType UnitSystem { get; set; }

        public ObservableCollection<TextItemVM<UnitSystemType>> UnitSystemsList { get; }

        public bool UseDxEncoding { get; set; }

        public bool UseDxRendering { get; set; }

        public bool UseSounds { get; set; }

        public IGoogleSettingsVM GoogleSettings { get; set; }
        #endregion
    }
}

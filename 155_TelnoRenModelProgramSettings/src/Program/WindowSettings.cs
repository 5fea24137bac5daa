using Win32 = MelraLin.Win32.Interop.Win32;

using System;

namespace TelnoRen.Model.ProgramSettings.Program {
    [Serializable]
    public class WindowSettings : SettingsFile<WindowSettings> {
        /// <summary>
        /// Defaults are windowed, no student screen, and scale 1 paired with Normal mode.
        /// </summary>
        public WindowSettings() {
            MainWindowFullScreen = false;
            StudentScreenEnabled = false;
            WindowUserScaling = 1;
            WindowUserScalingMode = WindowUserScalingEnum.Normal;
        }

        /// <summary>
        /// Null means no placement has been saved, which is distinct from a zero-filled placement.
        /// </summary>
        public Win32.WINDOWPLACEMENT? MainWindowPlacement { get; set; }


        public Win32.WINDOWPLACEMENT? FeedbackWindowPlacement { get; set; }


        /// <summary> Last state of the fullscreen flag </summary>
        /// <value> If the main window was in fullscreen last </value>
        public bool MainWindowFullScreen { get; set; }

        public bool StudentScreenEnabled { get; set; }


        /// <summary> When changing the resolution manually, we should try and recover the same
        /// mode. We therefore store the settings here.
        /// </summary>
        public double WindowUserScaling { get; set; }

        /// <summary> When changing the resolution manually, we should try and recover the same
        /// mode. We therefore store the settings here.
        /// </summary>
        public WindowUserScalingEnum WindowUserScalingMode { get; set; }

        /// <summary>
        /// XmlSerializer writes enum members by name, so renaming one stops saved files from
        /// loading that value.
        /// </summary>
        public enum WindowUserScalingEnum {
            Small,
            Normal,
            Large,
            Custom
        }
    }
}

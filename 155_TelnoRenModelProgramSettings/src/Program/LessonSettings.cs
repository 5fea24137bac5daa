/*
 * Persisted lesson settings. By default the license name serves as the name, the new screen
 * capture path is used and the maximum size is 1920 by 1080.
 */
using TelnoRen.Common;

using System;
using System.Windows;

namespace TelnoRen.Model.ProgramSettings.Program {
    [Serializable]
    public class LessonSettings : SettingsFile<LessonSettings> {
        public LessonSettings() {
            UseLicenseNameAsName = true;
            // System.Windows.Size, stored as width then height.
            MaxSize = new Size(1920, 1080);
            ScreenCaptureUseNew = true;
        }

        public bool UseLicenseNameAsName { get; set; }

        public string Name { get; set; }


        public string ContactInformation { get; set; }

        public string ContactInformation2 { get; set; }

        public string ContactInformation3 { get; set; }

        public string ImageFileName { get; set; }

        public Size MaxSize { get; set; }

        public bool ScreenCaptureUseNew { get; set; }
    }
}

using MelraLin.Collect.Core.Video;

using TelnoRen.Model.ProgramSettings.Gui;

using System;
using System.Xml.Serialization;

namespace TelnoRen.Model.ProgramSettings.Program {
    /// <summary> Defines a new settings object for GUI related settings. </summary>
    [Serializable]
    public class GuiSettings : SettingsFile<GuiSettings> {
        /// <summary>
        /// There is no constructor, so these counts start at 0. The angle arrays, Layout and
        /// WeightShiftDataBox stay null until loaded or assigned.
        /// </summary>
        public int AnalysisModeDesiredCaptureAngleCount { get; set; }
        public int AnalysisModeDesiredPlaybackAngleCount { get; set; }
        public bool AnalysisModeFillViewPort { get; set; }

        /// <summary> The preferred ordering for angles. </summary>
        /// <value> The order. </value>
        public CameraAngleEnum[] DefaultVideoAnglesOrder { get; set; }

        /// <summary> The preferred ordering for angles for Left handed golfers. </summary>
        /// <value> The order. </value>
        public CameraAngleEnum[] DefaultVideoAnglesOrderLeftHanded { get; set; }

        /// <summary> Gets or sets the application layout. </summary>
        /// <value> The layout. </value>
        public TelnoRen.Model.ProgramSettings.Gui.GuiLayout Layout { get; set; }

        /// <summary>
        /// Read from and written to the XML attribute "ViewMode". Keep that name so saved files
        /// still fill ViewModePlayback.
        /// </summary>
        [XmlAttribute("ViewMode")]
        public ViewMode ViewModePlayback { get; set; }

        public ViewMode ViewModeBuffering { get; set; }

        public WeightShiftDataBoxSettings WeightShiftDataBox { get; set; }

        public class WeightShiftDataBoxSettings {
            /// <summary>
            /// Defaults are a 250 ms trail, per-foot COP shown and 100 snap levels.
            /// UseColorSnapping is a float that is not set here, so it starts at 0.
            /// </summary>
            public WeightShiftDataBoxSettings() {
                ShowCopPerFoot = true;
                MaxTrailDurationMS = 250;
                SnapColorLevels = 100;
            }

            public int MaxTrailDurationMS { get; set; }

            public bool ShowCopPerFoot { get; set; }

            public int SnapColorLevels { get; set; }

            public float UseColorSnapping { get; set; }
        }
    }
}

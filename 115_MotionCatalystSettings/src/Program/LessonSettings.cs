/*
 * Holds lesson settings that are loaded and saved through SettingsFile, with defaults set in the
 * constructor. The capture backend enum is kept out of XML and travels as a wire-name string
 * through a carrier property whose setter parses it back into the enum.
 */
using System.ComponentModel;
using MelraLin.MotionCatalyst.DomainModel.Video;
using System;
using System.Xml.Serialization;

namespace MotionCatalyst.Settings.Program
{
    [Serializable]
    public class LessonSettings : SettingsFile<LessonSettings>
    {
        /// <summary>
        /// ScreenCaptureBackend is not set here, so it keeps the enum's default value until a
        /// loaded file supplies the carrier element.
        /// </summary>
        public LessonSettings()
        {
            UseLicenseNameAsName = true;
            MaxSize = new Size(1920, 1080);
            ScreenCaptureUseNew = true;
        }

        public string ContactInformation { get; set; }

        public string ContactInformation2 { get; set; }

        public string ContactInformation3 { get; set; }

        public string ImageFileName { get; set; }

        public Size MaxSize { get; set; }

        public string Name { get; set; }

        public bool ScreenCaptureUseNew { get; set; }

        /// <summary>
        /// The active screen- / window-capture backend.
        /// </summary>
        [XmlIgnore]
        public ScreenCaptureBackendEnum ScreenCaptureBackend { get; set; }

        /// <summary>
        /// XML serialization carrier for <see cref="ScreenCaptureBackend"/>, written as its wire name.
        /// An unknown value falls back to Auto with a warning log instead of failing the settings load.
        /// </summary>
        [XmlElement("ScreenCaptureBackend")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string ScreenCaptureBackendSerialized
        {
            get => ScreenCaptureBackend.ToWireString();
            set
            {
                // TryParse yields a nullable enum. The property pattern on the next line matches
                // only a non-null result and unwraps it into enumValue.
                var parsed = ScreenCaptureBackendEnumExtensions.TryParse(value);
                if (parsed is { } enumValue)
                {
                    ScreenCaptureBackend = enumValue;
                }
                else
                {
                    MotionCatalyst.Logging.Log.Model.Warn(
                        $"Unknown ScreenCaptureBackend setting '{value}' — falling back to auto");
                    ScreenCaptureBackend = ScreenCaptureBackendEnum.Auto;
                }
            }
        }

        public bool UseLicenseNameAsName { get; set; }
    }
}

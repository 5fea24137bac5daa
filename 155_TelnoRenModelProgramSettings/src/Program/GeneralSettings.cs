using TelnoRen.Common;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Crypto;

using System;
using System.Xml.Serialization;

namespace TelnoRen.Model.ProgramSettings.Program {
    /// <summary>
    /// Saved and loaded through the SettingsFile base. The constructor values are the defaults for
    /// a new file, and XML loading replaces only the members present in the file.
    /// </summary>
    [Serializable]
    public class GeneralSettings : SettingsFile<GeneralSettings> {
        /// <summary>
        /// Key passed to EncryptDecrypt for ObvaNexPassword. Passwords already saved under one key
        /// will not decrypt to the same text under another.
        /// </summary>
        private const string PassCode = "Code";

        public GeneralSettings() {
            RestoreSessionOnStartup = false;
            Units = UnitSystemType.Metric;
            LaunchMonitorSpeedUnit = LaunchMonitorSpeedUnit.KilometerPerHour;
            LaunchMonitorDistanceUnit = LaunchMonitorDistanceUnit.MeterOrCentimeter;
            UseSounds = true;
            ShowWelcomeWizard = true;
            FacilityName = "Your Name";
            ScreenCaptureFPS = 7;
            UseDynamicPressureDataFilter = false;
            UseDxRendering = true;
            UseDxEncoding = true;
            UseVideoReplay = true;
            UseProsilicaGigECameras = true;
            UsePointGreyCameras2 = false;
            UseIDSUeyeCameras = true;
            UseXimeaCameras = true;
            UseHalconCameras = true;
            UseSpinnakerCameras = true;
            DebugCameras = new DebugCamerasSettings();
            ExportClubTrajectoryToExcel = false;
            UseCustomObvaNexApiUrl = false;
            // Null and empty are treated alike by GetDecryptedOnlinePassword, which returns an
            // empty string for both.
            ObvaNexPassword = null;
            ObvaNexRememberLogin = false;
            ObvaNexUsername = null;
            CustomObvaNexApiUrl = "https://settings-hub.example/api/v1";
            VideoPlayer = VideoPlayerType.FFSM2;
            Sport = MelraLin.ObvaNex.Dto.SportEnum.Golf;

            // Default sort is by first name, ascending. The title is display text, but it also
            // takes part in Equals and GetHashCode, so two sorts that differ only in title are not
            // equal.
            StudentOrGroupSortSettings = new StudentOrGroupSortSettings(StudentOrGroupSortOption.FirstName, true, "First name (A-z)");
            UseCaptureQuickBuffering = false;
        }

        public bool UseCaptureQuickBuffering { get; set; }

        /// <summary> Option used when setting the unit for the launch monitor speed. </summary>
        public LaunchMonitorSpeedUnit LaunchMonitorSpeedUnit { get; set; }

        /// <summary> Option used when setting the unit for the launch monitor distance. </summary>
        public LaunchMonitorDistanceUnit LaunchMonitorDistanceUnit { get; set; }

        /// <summary> The custom ObvaNex server address. </summary>
        public string CustomObvaNexApiUrl { get; set; }

        /// <summary>
        /// Stored under the XML attribute "UseDxRendering2", not the property name. Values saved
        /// under any other attribute name are not read back, and the default true applies.
        /// </summary>
        [XmlAttribute("UseDxRendering2")]
        public bool UseDxRendering { get; set; }

        /// <summary>
        /// Stored under the XML attribute "UseDxEncoding2". A value saved under another name is
        /// ignored, and the default true applies.
        /// </summary>
        [XmlAttribute("UseDxEncoding2")]
        public bool UseDxEncoding { get; set; }

        /// <summary>
        /// Used to force the software to export the shaft and clubhead trajectory to an Excel workbook
        /// in addition to the trajectory.txt file that is created after a swing by default.
        /// </summary>
        public bool ExportClubTrajectoryToExcel { get; set; }


        /// <summary> Gets or sets general facilty name. </summary>
        /// <value> Name of the studio</value>
        public string FacilityName { get; set; }

        /// <summary> Stores the password for the online service. This should be saved encrypted.</summary>
        /// <value>The password as text.</value>
        public string ObvaNexPassword { get; set; }

        /// <summary> Whether or not to save login information for the online service. </summary>
        /// <value>If we should save the info or not.</value>
        public bool ObvaNexRememberLogin { get; set; }

        /// <summary> Stores the username for the online service. This is usually the email of the user.</summary>
        /// <value>The username.</value>
        public string ObvaNexUsername { get; set; }

        /// <summary>
        /// How many frames per second (fps) that should be recorded
        /// </summary>
        public int ScreenCaptureFPS { get; set; }

        /// <summary> Gets or sets a value indicating whether the [show welcome wizard]. </summary>
        /// <value> <c>true</c> if [show welcome wizard]; otherwise, <c>false</c>. </value>
        public bool ShowWelcomeWizard { get; set; }


        /// <summary> Gets or sets a value indicating the units used in the global settingz </summary>
        public UnitSystemType Units { get; set; }

        /// <summary> True if we should use a custom API URL (where ObvaNex is hosted). </summary>
        public bool UseCustomObvaNexApiUrl { get; set; }

        /// <summary> Enables to dynamically use filters from server </summary>
        public bool UseDynamicPressureDataFilter { get; set; }

        /// <summary>
        /// Uses IDS uEye Cameras?
        /// </summary>
        public bool UseIDSUeyeCameras { get; set; }

        /// <summary>
        /// Uses POINT GREY Cameras? (2)
        /// </summary>
        public bool UsePointGreyCameras2 { get; set; }

        /// <summary>
        /// Uses Prosilica GigE Cameras?
        /// </summary>
        public bool UseProsilicaGigECameras { get; set; }

        /// <summary> Gets or sets the restore session at startup. </summary>
        /// <value> the restore session at startup. </value>
        public bool RestoreSessionOnStartup { get; set; }

        /// <summary> Controls if sounds should be used anywhere in the software. </summary>
        public bool UseSounds { get; set; }

        public bool UseVideoReplay { get; set; }

        /// <summary>
        /// Uses Ximea Cameras?
        /// </summary>
        public bool UseXimeaCameras { get; set; }

        /// <summary> Gets or sets the name of the you tube person. </summary>
        /// <value> The name of the you tube person. </value>
        public string YouTubePersonName { get; set; }

        /// <summary> Gets or sets the you tube email. </summary>
        /// <value> The you tube email. </value>
        public string YouTubeEmail { get; set; }

        /// <summary> Gets or sets the you tube profile image path. </summary>
        /// <value> The image path. </value>
        public string YouTubeProfileImagePath { get; set; }

        /// <summary> Gets or sets the you tube access token. </summary>
        /// <value> The you tube access token. </value>
        public string YouTubeAccessToken { get; set; }

        /// <summary> Gets or sets the you tube refresh token. </summary>
        /// <value> The you tube refresh token. </value>
        public string YouTubeRefreshToken { get; set; }

        public VideoPlayerType VideoPlayer { get; set; }

        /// <summary>
        /// Uses Halcon Cameras?
        /// </summary>
        public bool UseHalconCameras { get; set; }

        public MelraLin.ObvaNex.Dto.SportEnum Sport { get; set; }

        public DebugCamerasSettings DebugCameras { get; set; }

        /// <summary>
        /// Returns an empty string when nothing is stored. Exceptions from Decrypt are not caught
        /// here, unlike MailSettings.GetDecryptedPassword, so callers see them.
        /// </summary>
        public string GetDecryptedOnlinePassword() {
            if (!string.IsNullOrEmpty(ObvaNexPassword)) {
                return EncryptDecrypt.Decrypt(ObvaNexPassword, PassCode);
            }
            return string.Empty;
        }

        /// <summary>
        /// Pass plain text. Only the encrypted form is kept in ObvaNexPassword.
        /// </summary>
        public void SetOnlinePasswordEncrypted(string password) {
            ObvaNexPassword = EncryptDecrypt.Encrypt(password, PassCode);
        }

        public StudentOrGroupSortSettings StudentOrGroupSortSettings { get; set; }

        /// <summary>
        /// Uses Spinnaker Cameras?
        /// </summary>
        public bool UseSpinnakerCameras { get; set; }
    }

    [System.Serializable]
    public class StudentOrGroupSortSettings : IEquatable<StudentOrGroupSortSettings> {
        public StudentOrGroupSortOption SortOption { get; set; }

        public StudentOrGroupSortSettings() {
        }
        public StudentOrGroupSortSettings(StudentOrGroupSortOption sortOption, bool ascending, string title) {
            SortOption = sortOption;
            Ascending = ascending;
            Title = title;
        }

        public bool Ascending { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Equality covers SortOption, Ascending and an ordinal comparison of Title. Two null
        /// titles count as equal.
        /// </summary>
        public bool Equals(StudentOrGroupSortSettings other) {
            if (ReferenceEquals(null, other)) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            return SortOption == other.SortOption && Ascending == other.Ascending && string.Equals(Title, other.Title);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            // Exact type match, so a derived instance never equals a base instance even when all
            // fields agree.
            if (obj.GetType() != this.GetType()) {
                return false;
            }

            return Equals((StudentOrGroupSortSettings)obj);
        }

        public override int GetHashCode() {
            // Multiply-and-xor hash over the same three fields used by Equals. The unchecked block
            // lets overflow wrap around instead of throwing.
            unchecked {
                var hashCode = (int)SortOption;
                hashCode = (hashCode * 397) ^ Ascending.GetHashCode();
                hashCode = (hashCode * 397) ^ (Title != null ? Title.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}

using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Logging;

namespace MotionCatalyst.Settings.Program;

[Serializable]
public class GeneralSettings : SettingsFile<GeneralSettings>
{
    /// <summary>
    /// Key given to EncryptDecrypt for the stored online password. Changing it makes saved
    /// passwords unreadable, and GetDecryptedOnlinePassword then returns an empty string.
    /// </summary>
    private const string PassCode = "Code";

    /// <summary>
    /// Prefix for secrets protected with machine+user bound protection (DPAPI).
    /// Stored values are not portable across Windows accounts or machines.
    /// </summary>
    private const string NewerSecretPrefix = "dpapi-machine1:";

    /// <summary>
    /// Backing field for UseGaldaRioNew, read only once UseGaldaRioNewSpecified is true.
    /// </summary>
    private bool _useGaldaRioNew;

    public GeneralSettings()
    {
        RestoreSessionOnStartup = false;
        UseRetroactiveCcmCorrection = true;
        Units = UnitSystemType.Imperial;
        LaunchMonitorSpeedUnit = LaunchMonitorSpeedUnit.KilometerPerHour;
        LaunchMonitorDistanceUnit = LaunchMonitorDistanceUnit.MeterOrCentimeter;
        UseSounds = true;
        SoundType = SoundType.CaptureCountdownTimer;
        ShowWelcomeWizard = true;
        ShowOnboardingGuide = true;
        ShowPromoteDownloadableRecording = true;
        FacilityName = "Your Name";
        ScreenCaptureFPS = 7; // THIS IS HARDCODED AND DOES NOT DO ANYTHING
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
        UseMVSCameras = true;
        UseMobileCameras = true;
        MobileCameraAutoConnect = true;
        UseTorbetroSDK = true;
        UseAxioForce = true;
        UseBodiTrak = true;
        UseBrisaVo = true;
        UseZebris = true;
        UseDirectShow = true;
        UseCoreAudio = true;
        UseTrackMan = true;
        UseForesight = true;
        UseForesightGc2Usb = false;
        UseForesightSim = false;
        UseGaldaRio = true;
        // Sets the field, not the property, so UseGaldaRioNewSpecified stays false and
        // UseGaldaRioNew follows UseGaldaRio until it is assigned or read from XML.
        _useGaldaRioNew = true;
        UseBriteTix = true;
        UseBriteTixKit = true;
        UseSkyTrak = false;
        DebugCameras = new DebugCamerasSettings();
        ExportClubTrajectoryToExcel = false;
        UseCustomObvaNexApiUrl = false;
        // Password and username start null, not empty. GetDecryptedOnlinePassword treats a null or
        // empty password as no password.
        ObvaNexPassword = null;
        ObvaNexRememberLogin = false;
        ObvaNexUsername = null;
        CustomObvaNexApiUrl = @"https://online.telnoren.com/api/v1";
        VideoPlayer = VideoPlayerType.FFSM2;
        DatabaseLockWaitBudgetSeconds = 0;
        Sport = SportEnum.None;
        Activity = ActivityEnum.None;
        // Default sort is ascending by first name. The title is display text stored with the
        // choice and is part of its equality.
        StudentOrGroupSortSettings = new StudentOrGroupSortSettings(StudentOrGroupSortOption.FirstName, true, "First name (A-z)");
        UseCaptureQuickBuffering = false;
        ForceVectors = new ForceVectorSettings();
        ExportData = new ExportDataSettings();
        AutoExport = new AutoExportSettings();
        PressureDistribution = new PressureDistributionSettings();
        DrawingToolColor = Color.Yellow;
        // 0 means no settings migration has been recorded as applied.
        LastAppliedSettingsMigrationVersion = 0;
        PrecisionClockType = PrecisionClockType.QPC;
        Language = null;
    }

    public PrecisionClockType PrecisionClockType { get; set; }
    public bool UseForesightSim { get; set; }
    public bool UseForesightGc2Usb { get; set; }
    public bool UseCaptureQuickBuffering { get; set; }
    public LaunchMonitorSpeedUnit LaunchMonitorSpeedUnit { get; set; }
    public LaunchMonitorDistanceUnit LaunchMonitorDistanceUnit { get; set; }
    public string CustomObvaNexApiUrl { get; set; }
    /// <summary>
    /// Stored as an XML attribute under the name given here. A value saved under the plain property
    /// name is ignored on load, and the constructor default applies.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("UseDxRendering2")]
    public bool UseDxRendering { get; set; }
    [System.Xml.Serialization.XmlAttribute("UseDxEncoding2")]
    public bool UseDxEncoding { get; set; }
    public bool ExportClubTrajectoryToExcel { get; set; }
    public string FacilityName { get; set; }
    public string ObvaNexPassword { get; set; }
    public bool ObvaNexRememberLogin { get; set; }
    public string ObvaNexUsername { get; set; }
    public int ScreenCaptureFPS { get; set; }
    public bool ShowWelcomeWizard { get; set; }
    public bool ShowOnboardingGuide { get; set; }
    public bool ShowPromoteDownloadableRecording { get; set; }
    public UnitSystemType Units { get; set; }
    public bool UseCustomObvaNexApiUrl { get; set; }
    public bool UseDynamicPressureDataFilter { get; set; }
    public bool UseIDSUeyeCameras { get; set; }
    public bool UsePointGreyCameras2 { get; set; }

    /// <summary>
    /// Enables Story 295 Prosilica GigE (gen-cp) cameras.
    /// </summary>
    public bool UseProsilicaGigECameras { get; set; }
    public bool RestoreSessionOnStartup { get; set; }
    public bool UseRetroactiveCcmCorrection { get; set; }
    public bool UseSounds { get; set; }
    public bool UseVideoReplay { get; set; }
    public bool UseXimeaCameras { get; set; }
    public string YouTubePersonName { get; set; }
    public string YouTubeEmail { get; set; }
    public string YouTubeProfileImagePath { get; set; }
    /// <summary>
    /// OAuth2 access token for the current session. Not serialized directly - the stored form
    /// lives in <see cref="YouTubeAccessTokenStored"/>.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public string YouTubeAccessToken
    {
        // Values carrying the DPAPI prefix read back as empty. The setter stores whatever it is
        // given; only the getter filters.
        get => ReadableSecret(YouTubeAccessTokenStored);
        set => YouTubeAccessTokenStored = value;
    }

    /// <summary>
    /// Stored form of <see cref="YouTubeAccessToken"/> as serialized to XML.
    /// </summary>
    [System.Xml.Serialization.XmlElement("YouTubeAccessToken")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public string YouTubeAccessTokenStored { get; set; }

    /// <summary>
    /// OAuth2 refresh token. Not serialized directly - see <see cref="YouTubeRefreshTokenStored"/>.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public string YouTubeRefreshToken
    {
        get => ReadableSecret(YouTubeRefreshTokenStored);
        set => YouTubeRefreshTokenStored = value;
    }

    /// <summary>
    /// Stored form of <see cref="YouTubeRefreshToken"/> as serialized to XML.
    /// </summary>
    [System.Xml.Serialization.XmlElement("YouTubeRefreshToken")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public string YouTubeRefreshTokenStored { get; set; }
    public VideoPlayerType VideoPlayer { get; set; }
    public int DatabaseLockWaitBudgetSeconds { get; set; }
    public bool UseHalconCameras { get; set; }
    public SportEnum Sport { get; set; }
    public ActivityEnum Activity { get; set; }
    public SoundType SoundType { get; set; }
    /// <summary>
    /// These sub-objects are created in the constructor, so a file that lacks one of the elements
    /// keeps those defaults.
    /// </summary>
    public DebugCamerasSettings DebugCameras { get; set; }
    public ForceVectorSettings ForceVectors { get; set; }
    public PressureDistributionSettings PressureDistribution { get; set; }
    public ExportDataSettings ExportData { get; set; }

    /// <summary>
    /// Settings tree for the auto-export and auto-import tabs of the export data
    /// screen. Persisted alongside <see cref="ExportData"/> in <c>General.Settings</c> (no separate
    /// JSON).
    /// </summary>
    public AutoExportSettings AutoExport { get; set; }
    public Color DrawingToolColor { get; set; }

    /// <summary>
    /// Returns an empty string for values still carrying the DPAPI machine+user prefix, so they are
    /// never shown as readable. Other values, including <c>null</c>, are returned unchanged.
    /// </summary>
    private static string? ReadableSecret(string? stored)
    {
        // Null passes through, so an unset token stays distinguishable from a filtered one, which
        // comes back empty.
        if (stored == null)
        {
            return null;
        }
        // Ordinal, case-sensitive prefix check.
        return !stored.StartsWith(NewerSecretPrefix, StringComparison.Ordinal)
                ? stored
                : string.Empty;
    }

    public string GetDecryptedOnlinePassword()
    {
        // A null or empty stored password returns empty without calling Decrypt.
        if (string.IsNullOrEmpty(ObvaNexPassword))
        {
            return string.Empty;
        }

        // Only format and cryptographic failures are logged and turned into an empty string. Any
        // other exception propagates.
        try
        {
            return TelnoRen.Utilities.Crypto.EncryptDecrypt.Decrypt(ObvaNexPassword, PassCode);
        }
        catch (Exception ex) when (ex is FormatException or System.Security.Cryptography.CryptographicException)
        {
            Log.Model.Warn(ex, "The saved ObvaNex password cannot be read, so it is treated as empty.");
            return string.Empty;
        }
    }

    public void SetOnlinePasswordEncrypted(string password)
    {
        // Only the encrypted form is stored. Read it back through GetDecryptedOnlinePassword, not
        // the property.
        ObvaNexPassword = TelnoRen.Utilities.Crypto.EncryptDecrypt.Encrypt(password, PassCode);
    }

    public StudentOrGroupSortSettings StudentOrGroupSortSettings { get; set; }
    public bool UseSpinnakerCameras { get; set; }
    public bool UseMVSCameras { get; set; }
    public bool UseMobileCameras { get; set; }
    public bool MobileCameraAutoConnect { get; set; }
    public bool UseTorbetroSDK { get; set; }
    public bool UseAxioForce { get; set; }
    public bool UseBodiTrak { get; set; }
    public bool UseBrisaVo { get; set; }
    public bool UseZebris { get; set; }
    public bool UseDirectShow { get; set; }
    public bool UseCoreAudio { get; set; }
    public bool UseTrackMan { get; set; }
    public bool UseForesight { get; set; }
    public bool UseGaldaRio { get; set; }

    public bool UseGaldaRioNew
    {
        // Until a value is set, this mirrors UseGaldaRio, so a file without this element inherits
        // the older flag.
        get => UseGaldaRioNewSpecified ? _useGaldaRioNew : UseGaldaRio;
        set
        {
            _useGaldaRioNew = value;
            UseGaldaRioNewSpecified = true;
        }
    }

    /// <summary>
    /// XmlSerializer's Specified pattern: when false, the UseGaldaRioNew element is not written.
    /// Reading the element sets it true.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool UseGaldaRioNewSpecified { get; set; }

    public bool UseBriteTix { get; set; } //we can't really call it "BriteTix" as it conflicts with the namespace
    public bool UseBriteTixKit { get; set; }

    /// <summary>
    /// Stored under this attribute name, not the property name. When the attribute is absent, the
    /// constructor default false applies.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("UseSkyTrak2")]
    public bool UseSkyTrak { get; set; }

    /// <summary>
    /// Highest settings-migration version that has already been applied. Used by
    /// <c>SharedSettingsMigrationService</c> to guarantee each migration runs exactly once.
    /// </summary>
    public int LastAppliedSettingsMigrationVersion { get; set; }

    /// <summary>
    /// User-selected UI language (ISO 639-1 two-letter code, e.g. "en", "ja").
    /// <c>null</c> means follow the host OS default.
    /// </summary>
    public string? Language { get; set; }
}

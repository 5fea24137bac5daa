namespace TelnoRen.Model.Interfaces.Messages;

/// <summary>
/// Names the sections of the settings window. Values follow declaration order starting at 0, so a
/// new section should be appended at the end so stored or passed numbers keep their meaning.
/// </summary>
public enum SettingsCategory
{
    /// <summary>
    /// General section of the settings window.
    /// </summary>
    General,
    /// <summary>
    /// Hardware section of the settings window.
    /// </summary>
    Hardware,
    /// <summary>
    /// Cameras section of the settings window.
    /// </summary>
    Cameras,
    /// <summary>
    /// Screen section of the settings window.
    /// </summary>
    Screen,
    /// <summary>
    /// LessonSharing section of the settings window.
    /// </summary>
    LessonSharing,
    /// <summary>
    /// VideoCapture section of the settings window.
    /// </summary>
    VideoCapture,
    /// <summary>
    /// MotionCapture section of the settings window.
    /// </summary>
    MotionCapture,
    /// <summary>
    /// AutoExport section of the settings window.
    /// </summary>
    AutoExport,
    /// <summary>
    /// SensorPlate section of the settings window.
    /// </summary>
    SensorPlate,
}

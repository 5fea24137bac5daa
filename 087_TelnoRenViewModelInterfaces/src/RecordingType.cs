namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Whether a recording is a single swing or a whole lesson.
/// </summary>
public enum RecordingType
{
    Swing,
    Lesson,
}

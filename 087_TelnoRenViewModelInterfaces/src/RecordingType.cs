namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Whether a recording is a single swing or a whole lesson.
/// </summary>
public enum RecordingType
{
    Swing,
    Lesson,
    /// <summary>Any other online recording (071 ObvaNexRecordingVM: every category but a video swing).</summary>
    Putt,
}

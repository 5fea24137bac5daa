/*
 * Message whose only content is a settable Folder string.
 */
namespace MelraLin.Collect.Core.PressurePad;

public sealed class LoadPressurePadCalibrationFileMessage
{
    public string Folder { get; set; }
}

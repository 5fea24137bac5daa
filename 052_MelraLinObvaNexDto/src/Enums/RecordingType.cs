/*
 * Recording kinds; VideoClip (1) is the only one besides None (0).
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum RecordingType 
    {
        None = 0,

        VideoClip = 1,
    }
}

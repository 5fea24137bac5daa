/*
 * Enum naming two video player kinds, FFSM2 and DS.
 */
namespace TelnoRen.Model.ProgramSettings.Program
{
    public enum VideoPlayerType
    {
        FFSM2,
        DS
    }
}

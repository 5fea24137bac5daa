/*
 * Simple tone map presets named by scene; Custom is the zero default.
 */
namespace MelraLin.Video.Core;

public enum ToneMapSimplePreset
{
    Custom,
    IndoorStudio,
    OutdoorDaylight,
    BacklitSubject,
    MixedLighting,
    HighIsoNoisy
}

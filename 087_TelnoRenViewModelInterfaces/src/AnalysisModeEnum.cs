/*
 * Lists the analysis modes; NotSet comes first, so it is the default value.
 */
namespace TelnoRen.ViewModel.Interfaces;

public enum AnalysisModeEnum
{ 
    NotSet,
    Neutral,
    Playback,
    Buffering
}

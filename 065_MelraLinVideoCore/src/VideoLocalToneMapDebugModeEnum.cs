/*
 * Debug views for local tone mapping; Off is the zero default.
 */
namespace MelraLin.Video.Core;

public enum VideoLocalToneMapDebugModeEnum
{
    Off,
    ShowEdge,
    ShowGain,
    ShowBaseY,
    SplitView
}

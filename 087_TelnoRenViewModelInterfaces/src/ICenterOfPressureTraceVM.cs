/*
 * Reactive, read-only inputs for drawing a centre-of-pressure trace: the visual data, the current
 * playback position, the longest trail to show, which trace it is, and its label.
 */
using System;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces;

public interface ICenterOfPressureTraceVM : IReactiveObject
{
    CenterOfPressureTraceVisualData Data                { get; }
    TimeSpan                        MaxTrailDuration    { get; }
    TimeSpan                        PlaybackPosition    { get; }
    CopTraceTypeEnum                TraceType           { get; }
    string                          TraceLabel          { get; }
}

/*
 * Holds one pose key point as a positional record: a name, a WPF Point and a float score.
 */
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

[ExcludeFromCodeCoverage]
internal sealed record PoseKeyPointVM(string Name, Point Point, float Score) : ReactiveRecord, IPoseKeyPointVM;

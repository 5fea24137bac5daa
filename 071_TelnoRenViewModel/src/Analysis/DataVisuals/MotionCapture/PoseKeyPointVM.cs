/*
 * Immutable reactive record for one pose keypoint, holding its name, 2D point and score.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

internal sealed record PoseKeyPointVM(
    string Name,
    Point Point,
    float Score
) : ReactiveRecord, IPoseKeyPointVM;

/*
 * Declares a sealed subclass of ModelVisual3D that adds no members of its own, so it behaves like
 * its base type.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using TelnoRen.ViewModel.Extensions;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

public sealed class SkeletonVisual3D : ModelVisual3D
{
}

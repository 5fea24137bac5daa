/*
 * Read-only, disposable view of club path measurements. Each angle comes as nullable degrees plus
 * display text. Dynamic loft, face angle and both swing planes also have a WPF Transform for
 * drawing their line. HasData lets the view decide whether to show any of it.
 */
using System.Windows;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using ReactiveUI;
using UnitsNet;
using UnitsNet.Units;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IClubPathVM: IDisposable
    {
        /* Properties */
        string ClubPathValueText { get; }
        /// <summary>
        /// Attack angle has degrees and text but no Transform. Club path has only text, unlike the
        /// four measurements that are drawn as lines.
        /// </summary>
        Nullable<double> AttackAngleDegrees { get; }
        string AttackAngleValueText { get; }
        Transform DynamicLoftAngleLineTransform { get; }
        Nullable<double> DynamicLoftDegrees { get; }
        string DynamicLoftValueText { get; }
        Nullable<double> FaceAngleDegrees { get; }
        Transform FaceAngleLineTransform { get; }
        string FaceAngleValueText { get; }
        Nullable<double> HorizontalSwingPlaneDegrees { get; }
        Transform HorizontalSwingPlaneLineTransform { get; }
        string HorizontalSwingPlaneValueText { get; }
        Nullable<double> VerticalSwingPlaneDegrees { get; }
        Transform VerticalSwingPlaneLineTransform { get; }
        string VerticalSwingPlaneValueText { get; }
        bool HasData { get; }
    }
}

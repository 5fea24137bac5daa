/*
 * Pairs one phase's stance sample with the rectangle, in units, that it occupies.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using TelnoRen.Utilities.Geometry;
using System.Runtime.InteropServices;

namespace TelnoRen.ViewModel.Interfaces;


[StructLayout(LayoutKind.Auto)]
public record struct PhaseStanceVisualData(IStanceSample PhaseStance, RectWithUnits Dimensions);

/*
 * Pairs a run of centre-of-pressure samples with the global index where it starts.
 */
using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.ViewModel.Interfaces;

[StructLayout(LayoutKind.Auto)]
public record struct CopPath(int GlobalStartIndex, TimeSample<Length2d>[] CopSamples);

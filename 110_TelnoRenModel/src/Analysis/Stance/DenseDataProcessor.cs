using System;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;

namespace TelnoRen.Model.Analysis.Stance;

/// <summary>
/// Processor using the dense grid-based algorithm.
/// Non-SIMD version for benchmarking - uses original DensePressureProcessor.
/// </summary>
public sealed class DenseDataProcessor : IPressureDataProcessor
{
    /// <summary>
    /// Processes a pressure frame using the dense processor.
    /// </summary>
    /// <param name="frame">The pressure sample to process (sparse format).</param>
    /// <param name="pressurePadVersion">Pressure pad version configuration.</param>
    /// <param name="pressurePadLayout">Pressure pad layout for spatial calculations.</param>
    /// <param name="pressureCellBounds">Pre-computed pressure cell bounds indexed by [row, column].</param>
    /// <param name="isLeftHanded">Handedness for directional calculations.</param>
    /// <returns>Processed stance data with footprint information.</returns>
    /// <exception cref="ArgumentNullException">Thrown when an argument is null.</exception>
    public StanceSamplePressure? Process(PressureSample frame, PressurePadVersion pressurePadVersion, IPressurePadLayout pressurePadLayout, SIRectangle[,] pressureCellBounds, bool isLeftHanded)
    {
        ArgumentNullException.ThrowIfNull(frame);
        ArgumentNullException.ThrowIfNull(pressurePadVersion);
        ArgumentNullException.ThrowIfNull(pressurePadLayout);
        ArgumentNullException.ThrowIfNull(pressureCellBounds);
        try
        {
            // The dense path can also yield null through the catch below, hence the nullable
            // return.
            return DensePressureProcessor.Create(frame, pressurePadVersion, pressurePadLayout, pressureCellBounds, isLeftHanded);
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Unexpected error processing pressure data with dense processor (no SIMD)");
            // Errors are logged and give a null result, matching the classic processor, so the two
            // processors can be swapped.
            return null;
        }
    }
}

/*
 * Pairs one pressure sample with its stance sample. The constructor rejects null for either one,
 * but a default instance of this struct still holds null in both.
 */
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using System;

namespace TelnoRen.Model.Interfaces.Analysis;

public struct PressureSampleWithStanceSample 
{
    public PressureSampleWithStanceSample(PressureSample sample, StanceSamplePressure stance)
    {
        Sample = sample ?? throw new ArgumentNullException(nameof(sample));
        Stance = stance ?? throw new ArgumentNullException(nameof(stance));
    }

    public PressureSample Sample { get; }
    public StanceSamplePressure Stance { get; }
}

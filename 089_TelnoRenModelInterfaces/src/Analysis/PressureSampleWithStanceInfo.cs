/*
 * Value type pairing one pressure sample with its pressure-based stance. The constructor rejects
 * null for either, but a default-constructed instance still holds nulls.
 */
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;

namespace TelnoRen.Model.Interfaces.Analysis;

public struct PressureSampleWithStanceInfo
{
    public PressureSampleWithStanceInfo(PressureSample sample, StanceInfoPressure stance)
    {
        Sample = sample ?? throw new System.ArgumentNullException(nameof(sample));
        Stance = stance ?? throw new System.ArgumentNullException(nameof(stance));
    }

    public PressureSample Sample
    {
        get;
    }

    public StanceInfoPressure Stance
    {
        get;
    }
}

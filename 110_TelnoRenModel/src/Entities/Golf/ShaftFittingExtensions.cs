/*
 * Converts a take's PelviRa shaft suggestion between UnitsNet quantities and the plain numbers
 * held in a ShaftFitting row. Reading turns each stored number back into a quantity and leaves
 * null fields null. Writing reverses this, so a 0.25 s peak lateral time is stored as 250 and an
 * 85% vertical force as 0.85. Both directions must use the same units for values to survive a
 * round trip.
 */
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using UnitsNet;

namespace TelnoRen.Model.Entities.Golf;

public static class ShaftFittingExtensions
{
    /// <summary>
    /// Returns None when the take has no PelviRa row. Units must mirror the write method: kg,
    /// cm/s, ms, decimal fraction and newtons.
    /// </summary>
    public static Optional<PelviRaSuggestedShaft> GetShaftFitting(this IScDbContext context, int takeId)
    {
        var shaftFitting =
            context.ShaftsFitting.FirstOrDefault(w => w.TakeId == takeId && w.Provider == ShaftFittingProviderEnum.PelviRa);
        if (shaftFitting is null) return Optional<PelviRaSuggestedShaft>.None;

        // The parse ignores case. If the stored text matches no member, shaftEnum keeps the enum's
        // default value, and that value's description is looked up.
        Enum.TryParse(shaftFitting.Shaft, true, out PelviRaShaftEnum shaftEnum);
        var suggestedShaft = new PelviRaSuggestedShaft
        {
            Shaft = PelviRaShaftDescription.ShaftDescriptions[shaftEnum],
            StaticMass = shaftFitting.StaticMass is { } ? Mass.FromKilograms(shaftFitting.StaticMass.Value) : null,
            LateralSpeed = shaftFitting.LateralSpeed is { } ? Speed.FromCentimetersPerSecond(shaftFitting.LateralSpeed.Value) : null,
            PeakLateralSpeed = shaftFitting.PeakLateralSpeed is { } ? Speed.FromCentimetersPerSecond(shaftFitting.PeakLateralSpeed.Value) : null,
            PeakLateralTime = shaftFitting.PeakLateralTime is { } ? Duration.FromMilliseconds(shaftFitting.PeakLateralTime.Value) : null,
            VerticalForce = shaftFitting.VerticalForce is { } ? Ratio.FromDecimalFractions(shaftFitting.VerticalForce.Value) : null,
            PeakForce = shaftFitting.PeakForce is { } ? Force.FromNewtons(shaftFitting.PeakForce.Value) : null,
        };

        return suggestedShaft;
    }
    public static void UpdateShaftFittingForPelviRa(this IScDbContext context, int takeId, Optional<PelviRaSuggestedShaft> suggestedShaftOpt)
    {
        // An empty suggestion leaves any stored row untouched.
        if (!suggestedShaftOpt.HasValue) return;

        var sgtedPelviRaShaft = suggestedShaftOpt.Value;

        // A row found by take id is overwritten whatever its provider. Otherwise a new row is
        // prepared, but nothing is attached until the take is confirmed to exist.
        var existingHardwareData = context.ShaftsFitting.FirstOrDefault(f => f.Take.Id == takeId) 
            ?? new ShaftFitting();

        var take = context.Takes.Find(takeId);
        if (take is null) return;

        existingHardwareData.Take = take;
        existingHardwareData.Provider = ShaftFittingProviderEnum.PelviRa;
        // The shaft is stored by its enum name, which the read method parses back.
        existingHardwareData.Shaft = sgtedPelviRaShaft.Shaft.ShaftType.ToString();
        existingHardwareData.LateralSpeed = sgtedPelviRaShaft.LateralSpeed?.CentimetersPerSecond;
        existingHardwareData.PeakForce = sgtedPelviRaShaft.PeakForce?.Newtons;
        existingHardwareData.PeakLateralSpeed = sgtedPelviRaShaft.PeakLateralSpeed?.CentimetersPerSecond;
        existingHardwareData.PeakLateralTime = sgtedPelviRaShaft.PeakLateralTime?.Milliseconds;
        existingHardwareData.StaticMass = sgtedPelviRaShaft.StaticMass?.Kilograms;
        existingHardwareData.VerticalForce = sgtedPelviRaShaft.VerticalForce?.DecimalFractions;
        // The timestamp is in UTC, unlike the local time used by the calibration history.
        existingHardwareData.LastUpdate = DateTime.UtcNow;
        context.ShaftsFitting.Upsert(existingHardwareData);
    }
}

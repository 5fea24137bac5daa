/*
 * Immutable value that groups plate type, highlight flag and position; it is the item from which a
 * template selector picks a layout template.
 */
using MelraLin.Collect.Core.SensorPlate;

namespace MotionCatalyst.Present.UserControls.SensorPlates;

public readonly struct SensorPlateLayoutPosition(
    SensorPlateWithCustomGapType plateType,
    bool highlighted,
    SensorPlatesPositionEnum position)
{
    public SensorPlateWithCustomGapType PlateType { get; } = plateType;
    public bool Highlighted { get; } = highlighted;
    public SensorPlatesPositionEnum Position { get; } = position;
}

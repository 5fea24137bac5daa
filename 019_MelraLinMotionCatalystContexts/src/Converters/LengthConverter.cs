/*
 * Stores UnitsNet Length values as a double of millimetres and rebuilds the Length from that
 * number on read.
 */
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using UnitsNet;

namespace MelraLin.MotionCatalyst.Contexts.Converters;

public sealed class LengthConverter : ValueConverter<Length, double>
{
    public LengthConverter()
        : base(
            length => length.Millimeters,
            value => Length.FromMillimeters(value))
    { }
}

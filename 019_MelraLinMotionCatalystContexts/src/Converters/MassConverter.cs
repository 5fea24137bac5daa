/*
 * Stores UnitsNet Mass values as a double of kilograms and rebuilds the Mass from that number on
 * read.
 */
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using UnitsNet;

namespace MelraLin.MotionCatalyst.Contexts.Converters;

public sealed class MassConverter : ValueConverter<Mass, double>
{
    public MassConverter()
        : base(
            mass => mass.Kilograms,
            value => Mass.FromKilograms(value))
    { }
}

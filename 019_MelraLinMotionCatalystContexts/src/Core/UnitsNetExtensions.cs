/*
 * Gives EF Core double converters to UnitsNet properties, one entity property per call: Length is
 * stored in millimetres and Mass in kilograms, and the nullable forms share those converters. A
 * property whose type carries [Owned] has that type registered as owned by the entity, and its own
 * Length and Mass members get the converters. Anything else is left alone, and the builder is
 * returned for chaining.
 */
using System.Reflection;
using MelraLin.MotionCatalyst.Contexts.Converters;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelraLin.MotionCatalyst.Contexts.Core;

public static class UnitsNetExtensions
{
    public static EntityTypeBuilder HandleUnitsNetTypes(this EntityTypeBuilder entityBuilder, PropertyInfo property)
    {
        // Length? uses the same LengthConverter as Length; EF Core keeps a null column null
        // without calling the converter, so only non-null values are converted.
        if (property.PropertyType == typeof(UnitsNet.Length) || property.PropertyType == typeof(UnitsNet.Length?))
        {
            entityBuilder.Property(property.Name).HasConversion<LengthConverter>();
        }
        else if (property.PropertyType == typeof(UnitsNet.Mass) || property.PropertyType == typeof(UnitsNet.Mass?))
        {
            entityBuilder.Property(property.Name).HasConversion<MassConverter>();
        }
        else if (property.PropertyType.GetCustomAttribute<OwnedAttribute>() != null)
        {
            entityBuilder.OwnsOne(property.PropertyType, property.Name, ownedBuilder =>
            {
                // As with the TimeSpan handler, only the owned type's direct members are checked;
                // deeper owned types are not walked.
                foreach (var ownedProperty in property.PropertyType.GetProperties())
                {
                    ConfigureUnitsNetProperty(ownedBuilder, ownedProperty);
                }
            });
        }

        return entityBuilder;
    }

    private static void ConfigureUnitsNetProperty(OwnedNavigationBuilder ownedBuilder, PropertyInfo property)
    {
        if (property.PropertyType == typeof(UnitsNet.Length) || property.PropertyType == typeof(UnitsNet.Length?))
        {
            ownedBuilder.Property(property.Name).HasConversion<LengthConverter>();
        }
        else if (property.PropertyType == typeof(UnitsNet.Mass) || property.PropertyType == typeof(UnitsNet.Mass?))
        {
            ownedBuilder.Property(property.Name).HasConversion<MassConverter>();
        }
    }
}

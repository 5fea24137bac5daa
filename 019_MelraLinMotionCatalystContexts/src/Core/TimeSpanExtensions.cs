/*
 * Gives EF Core tick-count converters to TimeSpan properties, one entity property per call.
 * TimeSpan and TimeSpan? properties get their matching converter. A property whose type carries
 * [Owned] has that type registered as owned by the entity, and its own TimeSpan members get the
 * same converters. Properties of any other type are left alone. The builder is returned for
 * chaining.
 */
using System.Reflection;
using MelraLin.MotionCatalyst.Contexts.Converters;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelraLin.MotionCatalyst.Contexts.Core;

public static class TimeSpanExtensions
{
    public static EntityTypeBuilder HandleTimeSpanTypes(this EntityTypeBuilder entityBuilder, PropertyInfo property)
    {
        if (property.PropertyType == typeof(TimeSpan))
        {
            entityBuilder.Property(property.Name).HasConversion<TimeSpanConverter>();
        }
        else if (property.PropertyType == typeof(TimeSpan?))
        {
            entityBuilder.Property(property.Name).HasConversion<NullableTimeSpanConverter>();
        }
        else if (property.PropertyType.GetCustomAttribute<OwnedAttribute>() != null)
        {
            entityBuilder.OwnsOne(property.PropertyType, property.Name, ownedBuilder =>
            {
                // Only one level is covered: an owned type nested inside this owned type has its
                // TimeSpan members left without converters here.
                foreach (var ownedProperty in property.PropertyType.GetProperties())
                {
                    ConfigureTimeSpanProperty(ownedBuilder, ownedProperty);
                }
            });
        }

        return entityBuilder;
    }

    private static void ConfigureTimeSpanProperty(OwnedNavigationBuilder ownedBuilder, PropertyInfo property)
    {
        if (property.PropertyType == typeof(TimeSpan))
        {
            ownedBuilder.Property(property.Name).HasConversion<TimeSpanConverter>();
        }
        else if (property.PropertyType == typeof(TimeSpan?))
        {
            ownedBuilder.Property(property.Name).HasConversion<NullableTimeSpanConverter>();
        }
    }
}

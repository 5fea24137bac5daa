using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata;
using System.Collections.Concurrent;
using System.Linq;

namespace MelraLin.MotionCatalyst.Contexts.Interceptors;

/// <summary>
/// Reads SQL NULL back as the empty string for properties tagged with <see cref="AnnotationName"/>.
/// </summary>
/// <remarks>
/// Reads only: nothing is rewritten on save.
/// </remarks>
public sealed class NullStringMaterializationInterceptor : IMaterializationInterceptor
{
    /// <summary>
    /// The annotation that tags a property whose database null is read as the empty string.
    /// </summary>
    public const string AnnotationName = "MotionCatalyst:NullReadsAsEmptyString";

    /// <remarks>
    /// The tagged properties of an entity type are read once and cached, shared across contexts.
    /// </remarks>
    private readonly ConcurrentDictionary<IEntityType, IProperty[]> _taggedProperties = new();

    /// <summary>
    /// Private so that the shared Instance is the only one and the cache is filled once.
    /// </summary>
    private NullStringMaterializationInterceptor()
    {
    }

    public object InitializedInstance(MaterializationInterceptionData materializationData, object entity)
    {
        // Runs after the entity is built, so it overwrites only nulls that were read, never
        // non-null values.
        foreach (IProperty property in _taggedProperties.GetOrAdd(materializationData.EntityType, FindTaggedProperties))
        {
            if (materializationData.GetPropertyValue(property) is null)
            {
                // Written through reflection on the property setter, so a property with no setter
                // is filtered out beforehand.
                property.PropertyInfo.SetValue(entity, string.Empty);
            }
        }

        return entity;
    }

    private static IProperty[] FindTaggedProperties(IEntityType entityType)
    {
        // A property needs the annotation and a settable CLR property; types with no tagged
        // properties cache an empty array and cost only the lookup.
        return entityType.GetProperties()
            .Where(property => property.FindAnnotation(AnnotationName) is not null && property.PropertyInfo?.SetMethod is not null)
            .ToArray();
    }

    public static readonly NullStringMaterializationInterceptor Instance = new();
}

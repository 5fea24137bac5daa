/*
 * Reads the embedded activities.json catalog and turns it into an ActivityCatalog keyed by
 * ActivityEnum. Load and LoadAsync differ only in how they fetch the text through
 * CatalogResourceHelper. Both pass it to LoadFromJson, which deserializes with the shared
 * JsonOptions and maps each entry's capture settings, group and bookmark preset onto domain
 * records. Entries whose activity can't be resolved are dropped with a trace warning.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Activities;

using System.Diagnostics;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Catalog.Activities.Json;

/// <summary>
/// Loads activity catalog from embedded resources.
/// </summary>
public sealed class ActivityCatalogLoaderService : IActivityCatalogLoaderService
{
    /// <inheritdoc/>
    public IActivityCatalog Load()
    {
        var json = CatalogResourceHelper.GetEmbeddedResourceSync(typeof(ActivityCatalogLoaderService), "Activities", "activities.json");
        return LoadFromJson(json);
    }

    /// <inheritdoc/>
    public async Task<IActivityCatalog> LoadAsync()
    {
        var json = await CatalogResourceHelper.GetEmbeddedResource(typeof(ActivityCatalogLoaderService), "Activities", "activities.json").ConfigureAwait(false);
        return LoadFromJson(json);
    }

    public IActivityCatalog LoadFromJson(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            throw new ArgumentNullException(nameof(json));
        }

        // A JSON document that is the literal null deserializes to null and becomes an
        // InvalidOperationException. Malformed JSON surfaces as the serializer's own
        // JsonException.
        var serializableCatalog = System.Text.Json.JsonSerializer.Deserialize<SerializableActivityCatalog>(json, CatalogResourceHelper.JsonOptions)
            ?? throw new InvalidOperationException("Failed to deserialize activity catalog");

        // Convert serializable format to domain model
        var activities = new Dictionary<ActivityEnum, ActivityDefinition>();

        foreach (var (key, serialized) in serializableCatalog.Activities)
        {
            // Try parsing by id first, then fall back to dynamic key parsing
            if (!TryParseActivityEnum(key, serialized.Id, out var activityEnum))
            {
                // Unknown entries are logged and skipped rather than failing the whole catalog, so
                // the result may hold fewer activities than the JSON.
                Trace.TraceWarning("Skipping unknown activity '{0}' (id={1})", key, serialized.Id);
                continue;
            }

            var captureParams = new ActivityCaptureParameters
            {
                DurationSec = serialized.Capture.DurationSec,
                BeforeTriggerSec = serialized.Capture.BeforeTriggerSec,
                Customizable = serialized.Capture.Customizable,
                Triggers = serialized.Capture.Triggers,
                Variations = serialized.Capture.Variations ?? new List<string>(),
                TargetTakesPerPlayer = serialized.Capture.TargetTakesPerPlayer
            };

            var definition = new ActivityDefinition
            {
                Activity = activityEnum,
                Group = serialized.Group,
                CaptureParameters = captureParams,
                BookmarkPreset = serialized.Bookmarks
            };

            // Indexer assignment rather than Add, so when two entries resolve to the same enum the
            // one processed later replaces the earlier one instead of throwing.
            activities[activityEnum] = definition;
        }

        return new ActivityCatalog(serializableCatalog.Version, activities);
    }

    private static bool TryParseActivityEnum(string key, int id, out ActivityEnum activityEnum)
    {
        // 1. Try enum parse by id value
        if (Enum.IsDefined(typeof(ActivityEnum), id))
        {
            // A defined numeric id wins outright, so the key is not consulted even if it would
            // name a different activity.
            activityEnum = (ActivityEnum)id;
            return true;
        }

        // 2. Convert "jump_rope" → "JumpRope" and try enum parse
        var pascal = string.Concat(key.Split('_').Where(s => s.Length > 0).Select(s => char.ToUpperInvariant(s[0]) + s[1..]));
        if (Enum.TryParse(pascal, ignoreCase: true, out activityEnum))
        {
            return true;
        }

        activityEnum = default;
        return false;
    }
}

using System.Diagnostics;
using System.Text.Json;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Catalog.Sports.Json;

namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Sports;

/// <summary>
/// Loads sport catalog from the embedded sports resource.
/// </summary>
public sealed class SportCatalogLoaderService : ISportCatalogLoaderService
{
    /// <summary>
    /// Loads the sport catalog from the embedded sports resource.
    /// </summary>
    /// <returns>The loaded sport catalog.</returns>
    /// <exception cref="InvalidOperationException">Thrown if deserialization fails.</exception>
    /// <exception cref="ArgumentException">Thrown if catalog data is invalid.</exception>
    public async Task<ISportCatalog> LoadAsync()
    {
        // The resource is looked up in the assembly that defines this loader.
        var json = await CatalogResourceHelper.GetEmbeddedResource(
            typeof(SportCatalogLoaderService), "Sports", "sports.json").ConfigureAwait(false);

        return LoadFromJson(json);
    }

    /// <summary>
    /// Loads the sport catalog from a JSON string.
    /// </summary>
    /// <param name="json">JSON content to deserialize.</param>
    /// <returns>The loaded sport catalog.</returns>
    /// <exception cref="ArgumentNullException">Thrown if json is null or empty.</exception>
    /// <exception cref="InvalidOperationException">Thrown if deserialization fails.</exception>
    /// <exception cref="ArgumentException">Thrown if catalog data is invalid.</exception>
    public ISportCatalog LoadFromJson(string json)
    {
        // Empty or whitespace input throws ArgumentNullException as well, not only null.
        if (string.IsNullOrWhiteSpace(json))
            throw new ArgumentNullException(nameof(json));

        var serializableCatalog =
            JsonSerializer.Deserialize<SerializableSportCatalog>(json, CatalogResourceHelper.JsonOptions)
            ?? throw new InvalidOperationException("Failed to deserialize sport catalog");

        var sports = new Dictionary<SportEnum, SportDefinition>();

        foreach (var (key, sportData) in serializableCatalog.Sports)
        {
            // Parse enum name
            if (!TryParseSportEnum(key, sportData.Id, out var sportEnum))
            {
                // Unknown sports are skipped with a warning, so a newer catalog still loads.
                Trace.TraceWarning("Skipping unknown sport '{0}' (id={1})", key, sportData.Id);
                continue;
            }

            var definition = new SportDefinition
            {
                Sport = sportEnum,
                Label = sportData.Label,
                HasActivities = sportData.HasActivities,
                Activities = sportData.Activities ?? new List<string>(),
                DefaultActivity = sportData.DefaultActivity
            };

            // Indexer assignment means a later entry with the same sport replaces the earlier one
            // instead of throwing.
            sports[sportEnum] = definition;
        }

        return new SportCatalog(serializableCatalog.Version, sports);
    }

    private static bool TryParseSportEnum(string key, int id, out SportEnum sportEnum)
    {
        // First try ID-based lookup
        if (Enum.IsDefined(typeof(SportEnum), id))
        {
            sportEnum = (SportEnum)id;
            return true;
        }

        // Try parsing from key (PascalCase conversion from snake_case)
        // e.g., "weightlifting" -> try exact match "weightlifting"
        // If key is snake_case, convert to PascalCase
        var enumName = string.Concat(
            key.Split('_')
                .Where(s => s.Length > 0)
                .Select(s => char.ToUpperInvariant(s[0]) + s[1..]));

        // Case-insensitive, so a key already matching the enum name in any case parses too.
        if (Enum.TryParse(enumName, ignoreCase: true, out sportEnum))
            return true;

        sportEnum = default;
        return false;
    }
}

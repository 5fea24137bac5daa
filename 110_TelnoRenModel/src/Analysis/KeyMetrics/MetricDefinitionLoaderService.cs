/*
 * Loads metric definitions from JSON text, from a single file, or from every *.json file in a
 * directory, and turns each serialized entry into a domain metric definition. Directory loading
 * fans out to file loading, which reads the text and passes it to the JSON loader. That loader
 * unwraps an optional "metrics" envelope, deserializes a list and maps each item through the
 * conversion helpers. Each public entry point throws ArgumentNullException on null or empty input,
 * but otherwise logs failures and returns an empty collection. The only shared state is the
 * serializer options built once in the constructor.
 */
using MotionCatalyst.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Json;
using UnitsNet;
using MelraLin.DomainModel.Core;

namespace TelnoRen.Model.Analysis.KeyMetrics;

public sealed class MetricDefinitionLoaderService : IMetricDefinitionLoaderService
{
    /// <summary>
    /// Built once and reused by every deserialization call, so property-name matching rules stay
    /// the same across all loads.
    /// </summary>
    readonly JsonSerializerOptions _jsonOptions;

    public MetricDefinitionLoaderService()
    {
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip
        };
    }

    public async Task<IReadOnlyCollection<IMetricDefinition>> LoadFromJsonFileAsync(string filePath)
    {
        // The check runs before the try block, so this exception reaches the caller instead of
        // being logged and swallowed.
        if (string.IsNullOrEmpty(filePath))
            throw new ArgumentNullException(nameof(filePath));

        try
        {
            // A missing file only logs a warning and yields an empty collection, so a directory
            // load still keeps the other files' results.
            if (!File.Exists(filePath))
            {
                Log.Model.Warn($"Metric definition file not found: {filePath}");
                return Array.Empty<IMetricDefinition>();
            }

            var jsonContent = await File.ReadAllTextAsync(filePath);
            return LoadFromJson(jsonContent);
        }
        catch (Exception ex)
        {
            // Catches read failures such as I/O or access errors. LoadFromJson already catches its
            // own errors and returns empty.
            Log.Model.Error(ex, $"Error loading metric definitions from file: {filePath}");
            return Array.Empty<IMetricDefinition>();
        }
    }

    public IReadOnlyCollection<IMetricDefinition> LoadFromJson(string json)
    {
        if (string.IsNullOrEmpty(json))
            throw new ArgumentNullException(nameof(json));

        try
        {
            // Unwrap {"metrics": [...]} envelope if present.
            string jsonToDeserialize = json;
            // The text is parsed once only to inspect the root. With {"metrics":[{...}]} the inner
            // array text is deserialized, while a bare [...] passes through unchanged.
            using (var doc = JsonDocument.Parse(json))
            {
                if (doc.RootElement.ValueKind == JsonValueKind.Object &&
                    doc.RootElement.TryGetProperty("metrics", out var metricsEl))
                {
                    jsonToDeserialize = metricsEl.GetRawText();
                }
            }

            // A root object without a "metrics" property cannot bind to a list, so it throws here
            // and ends in the catch below with an empty result.
            var serializedDefinitions = JsonSerializer.Deserialize<List<SerializableMetricDefinition>>(
                jsonToDeserialize, _jsonOptions);

            // The literal JSON null deserializes to null and [] to an empty list. Both return the
            // shared empty array.
            if (serializedDefinitions == null || serializedDefinitions.Count == 0)
                return Array.Empty<IMetricDefinition>();

            // If converting any single entry throws, the catch discards the whole batch, not only
            // that entry.
            return serializedDefinitions.Select(ToMetricDefinition).ToList();
        }
        catch (Exception ex)
        {
            // Logs the complete JSON text, so large inputs produce large log entries.
            Log.Model.Error(ex, $"Error deserializing metric definitions from JSON: {json}");
            return Array.Empty<IMetricDefinition>();
        }
    }

    public async Task<IReadOnlyCollection<IMetricDefinition>> LoadFromDirectoryAsync(string directoryPath)
    {
        if (string.IsNullOrEmpty(directoryPath))
            throw new ArgumentNullException(nameof(directoryPath));

        try
        {
            if (!Directory.Exists(directoryPath))
            {
                Log.Model.Warn($"Metric definition directory not found: {directoryPath}");
                return Array.Empty<IMetricDefinition>();
            }

            DirectoryInfo directory = new DirectoryInfo(directoryPath);
            // Only files directly in this directory that match the pattern are included.
            // Subdirectories are not searched.
            List<FileInfo> jsonFiles = directory.EnumerateFiles("*.json").ToList();
            List<Task<IReadOnlyCollection<IMetricDefinition>>> loadTasks = new List<Task<IReadOnlyCollection<IMetricDefinition>>>(jsonFiles.Count);
            foreach (FileInfo file in jsonFiles)
            {
                // All files load concurrently. Each task returns empty on failure, so one bad file
                // does not drop the results from the others.
                loadTasks.Add(LoadFromJsonFileAsync(file.FullName));
            }

            var definitionCollections = await Task.WhenAll(loadTasks);
            // Results are flattened in file-enumeration order, and definitions repeated across
            // files are all kept.
            return definitionCollections.SelectMany(defs => defs).ToList();
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, $"Error loading metric definitions from directory: {directoryPath}");
            return Array.Empty<IMetricDefinition>();
        }
    }

    /// <summary>
    /// Unparseable activity names become Any and are then filtered out, which also drops a literal
    /// "Any". Unknown category names instead become All and are kept, so ["unknown"] yields [All].
    /// A null names list throws, and LoadFromJson catches that.
    /// </summary>
    static IMetricDefinition ToMetricDefinition(SerializableMetricDefinition serializedDefinition)
    {
        // Convert activity names to enum values
        var applicableActivities = serializedDefinition.ApplicableActivities
            .Select(activityName => Enum.TryParse<ActivityEnum>(activityName, true, out var activity) ? activity : ActivityEnum.Any)
            .Where(activity => activity != ActivityEnum.Any)
            .ToList();

        // Convert metric category names to enum values
        var metricCategories = serializedDefinition.Categories
            .Select(categoryName => Enum.TryParse<MetricCategoryEnum>(categoryName, true, out var category) ? category : MetricCategoryEnum.All)
            .ToList();

        // Parse value ranges
        var valueRanges = ParseValueRanges(serializedDefinition);

        // Parse units - support "imperial" and/or "metric" keys in the unit dictionary
        var imperialUnit = ParseUnit(serializedDefinition.Unit?.Imperial, serializedDefinition);
        // The constructor takes the metric unit before the imperial unit, which is the reverse of
        // the order they are parsed in.
        var metricUnit = ParseUnit(serializedDefinition.Unit?.Metric, serializedDefinition);

        return new MetricDefinition(
            serializedDefinition.OfficialName,
            serializedDefinition.Locations,
            serializedDefinition.DataSources,
            serializedDefinition.MetricCalculation,
            serializedDefinition.Method,
            serializedDefinition.Description,
            metricCategories,
            metricUnit,
            imperialUnit,
            serializedDefinition.IsDisabled,
            applicableActivities,
            valueRanges,
            serializedDefinition.SupportsBodyWeightNormalization);
    }

    /// <summary>
    /// Returns an empty list when no ranges are given. Each range filters its activities by the
    /// same rule as the definition-level activities.
    /// </summary>
    static List<ValueRange> ParseValueRanges(SerializableMetricDefinition serializedDefinition)
    {
        var valueRanges = new List<ValueRange>();

        if (serializedDefinition.ValueRanges != null && serializedDefinition.ValueRanges.Count > 0)
        {
            valueRanges = serializedDefinition.ValueRanges.Select(serializedRange =>
            {
                // Convert activity names to enum values for this specific value range
                var rangeActivities = serializedRange.Activities
                    .Select(activityName => Enum.TryParse<ActivityEnum>(activityName, true, out var activity) ? activity : ActivityEnum.Any)
                    .Where(activity => activity != ActivityEnum.Any)
                    .ToList();

                return new ValueRange
                {
                    ValidMin = serializedRange.ValidMin,
                    ValidMax = serializedRange.ValidMax,
                    TargetMin = serializedRange.TargetMin,
                    TargetMax = serializedRange.TargetMax,
                    Activities = rangeActivities
                };
            }).ToList();
        }

        return valueRanges;
    }

    /// <summary>
    /// Returns null when either the abbreviation or the quantity name is blank. Otherwise the
    /// UnitsNet default parser looks up the abbreviation within the named quantity, for example
    /// "cm" within "Length".
    /// </summary>
    static UnitInfo? ParseUnit(string? unit, SerializableMetricDefinition metric)
    {
        if (string.IsNullOrWhiteSpace(unit) ||
            string.IsNullOrWhiteSpace(metric.Unit?.Quantity))
        {
            return null;
        }

        try
        {
            return UnitsNet.UnitParser.Default.GetUnitFromAbbreviation(metric.Unit.Quantity, unit);
        }
        catch (Exception ex)
        {
            // A failed lookup is only a warning. The method returns null, so the definition still
            // loads without that unit.
            Log.Model.Warn(ex, $"Failed to parse unit {unit} for '{metric}");
        }

        return null;
    }
}

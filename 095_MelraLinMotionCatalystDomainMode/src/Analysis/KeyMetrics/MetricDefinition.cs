/*
 * Describes one key metric as an immutable record. The constructor stores the locations, data
 * sources, calculation, method, categories, units, activities and value ranges. It then derives an
 * Id, and builds Name and Description from that same data when no official text is given.
 * CreateId, GenerateName and GenerateDescription all read properties that must already be
 * assigned.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Json;

using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;

public sealed record MetricDefinition : IMetricDefinition
{
    public MetricDefinition(
        string? officialName,
        List<string> locations,
        List<SerializableMetricDataSource> dataSources,
        string metricCalculation,
        string? method,
        string? description,
        List<MetricCategoryEnum> categories,
        UnitInfo metricUnit,
        UnitInfo imperialUnit,
        bool isDisabled = false,
        List<ActivityEnum>? applicableActivities = null,
        List<ValueRange>? valueRanges = null,
        bool supportsBodyWeightNormalization = false)
    {
        Locations = locations;
        DataSources = dataSources;
        MetricCalculation = metricCalculation;
        // An empty method string is stored as null, so the Id, name and description builders need
        // only one check for a missing method.
        Method = !string.IsNullOrEmpty(method) ? method : null;
        Categories = categories;
        IsDisabled = isDisabled;
        // A missing activity list becomes an empty one, while ValueRanges below stays null when
        // not given.
        ApplicableActivities = applicableActivities ?? [];
        MetricUnit = metricUnit;
        ImperialUnit = imperialUnit;
        ValueRanges = valueRanges;
        SupportsBodyWeightNormalization = supportsBodyWeightNormalization;
        // Must stay after every assignment above, because CreateId reads Locations, DataSources,
        // MetricCalculation and Method.
        Id = CreateId();
        Name = !string.IsNullOrEmpty(officialName) ? officialName : GenerateName();
        // Runs after Name is set, since GenerateDescription falls back to Name for location and
        // source counts it has no template for.
        Description = !string.IsNullOrEmpty(description) ? description : GenerateDescription();
    }

    public string Name { get; }
    public string Id { get; }

    public string Description { get; }

    public IReadOnlyList<MetricCategoryEnum> Categories { get; }
    public IReadOnlyList<string> Locations { get; }
    public IReadOnlyList<SerializableMetricDataSource> DataSources { get; }
    public string MetricCalculation { get; }
    public string? Method { get; }

    public bool IsDisabled { get; }
    public IReadOnlyList<ActivityEnum> ApplicableActivities { get; }
    
    /// <summary>
    /// Metric unit.
    /// </summary>
    public UnitInfo MetricUnit { get; }

    /// <summary>
    /// Imperial unit.
    /// </summary>
    public UnitInfo ImperialUnit { get; }


    /// <summary>
    /// Value ranges with validation (extreme bounds) and target zones (optimal).
    /// </summary>
    public IReadOnlyList<ValueRange>? ValueRanges { get; }

    /// <summary>
    /// When true, the metric value will be divided by athlete's body weight
    /// for inter-athlete comparison. For example, Peak Hip Drive Z ranges
    /// from -19 Nm to -1365 Nm between athletes in raw values, making
    /// direct comparison impractical. With normalization, this becomes
    /// approximately -0.23 to -2.4 Nm/kg. Only applies to torque metrics with body weight available.
    /// </summary>
    public bool SupportsBodyWeightNormalization { get; }

    /// <summary>
    /// Joins the location names, then each data source as provider_source, then the calculation and
    /// the method, with no separator between entries of the same list. For example, locations Hip
    /// and Knee, one source with provider P and source Torque, calculation Max and method M give
    /// HipKnee_P_Torque_Max_M.
    /// </summary>
    private string CreateId()
    {
        var id =
            string.Concat(DataSources.Select(s => $"{s.Provider}_{s.DataSource}")) +
            $"_{MetricCalculation}";

        if (Locations.Count > 0)
        {
            id = $"{string.Concat(Locations)}_{id}";
        }

        if (!string.IsNullOrEmpty(Method))
        {
            return $"{id}_{Method}";
        }

        return id;
    }

    private string GenerateName()
    {
        
        // The switch has only a discard arm, so any count joins the entries with " and ". One
        // location gives just its name, and none gives empty text.
        var locationsText = Locations.Count switch
        {
            _ => string.Join(" and ", Locations)
        };
        
        
        var dataSourceText = DataSources.Count switch
        {
           _ => string.Join(" and ", DataSources.Select(s => s.DataSource))
        };
        
        var methodText = !string.IsNullOrEmpty(Method) ? $" ({Method})" : string.Empty;
        
        return $"{locationsText} {dataSourceText} {MetricCalculation}{methodText}";
    }
    
    private string GenerateDescription()
    {
        
        var methodText = !string.IsNullOrEmpty(Method) ? " (" + Method + ")" : string.Empty;
        
        // Only one data source with zero, one or two locations gets a sentence. A two-location
        // Ratio reads "at A relative to B", other two-location calculations read "from A to B",
        // and every other combination reuses Name.
        return (Locations.Count, DataSources.Count) switch
        {
            (0, 1) => DataSources[0].DataSource + methodText,
            (1, 1) => $"{MetricCalculation} of {DataSources[0].DataSource} during/at {Locations[0]}{methodText}",
            (2, 1) when MetricCalculation.Equals( "Ratio") => $"{MetricCalculation} of {DataSources[0].DataSource} at {Locations[0]} relative to {Locations[1]}{methodText}",
            (2, 1) => $"{MetricCalculation} of {DataSources[0].DataSource} from {Locations[0]} to {Locations[1]}{methodText}",
            _ => Name ?? "",
        };
    }
}

/*
 * Turns a metric into display strings: id, name, description, formatted value, localized category
 * and error state. One constructor takes a ready-made value string, flags an error when it is null
 * and uses a generic localized message. The other formats a statistic's result for a unit system,
 * an optional body weight and normalization, and takes its error state and description from the
 * metric's own state.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using System.Collections.Immutable;
using System.Linq;

using UnitsNet;

using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;

using ReactiveUI;

using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.ViewModel.Analysis.KeyMetrics;

public sealed class KeyMetricItemVM : ReactiveObject, IKeyMetricItemVM
{
    public KeyMetricItemVM(IMetricDefinition metric, string value)
    {
        Id = metric.Id;
        Name = metric.Name;
        Description = metric.Description;
        Value = value;
        Category = GetCategoryDisplayName(metric);
        // Only a null value counts as an error here, so an empty string is shown as a normal
        // value. HasErrorDescription stays false in this constructor even when ErrorDescription is
        // set.
        HasError = value == null;
        if (HasError)
            ErrorDescription = GetGenericErrorDescription();
    }

    public KeyMetricItemVM(IBaseStatistic metric, UnitSystemType unitSystem, Mass? bodyWeight = null, bool normalize = false)
    {
        Id = metric.Definition.Id;
        Name = metric.Definition.Name;
        Description = metric.Definition.Description;
        // Body weight may be null, and it is passed through as given together with the normalize
        // flag.
        Value = metric.GetResultString(unitSystem, bodyWeight, normalize, "s2");
        Category = GetCategoryDisplayName(metric.Definition);
        // Only a warning (e.g. a missing locating marker) or a metric not yet calculated count as HasError. The Error
        // state gets a description but not the error flag.
        HasError = metric.State.State is MetricStateEnum.Warning or MetricStateEnum.NotInitialized;
        HasErrorDescription = metric.State.State is 
                                  MetricStateEnum.Warning or 
                                  MetricStateEnum.NotInitialized or 
                                  MetricStateEnum.Error;
        // For states other than Warning, NotInitialized and Error, ErrorDescription stays null.
        if (HasErrorDescription)
            ErrorDescription = metric.State.Description;
    }

    public string Id { get; }
    public string Name { get; }
    public string Description { get; }
    public string ErrorDescription { get; }

    public bool HasError { get; }
    public bool HasErrorDescription { get; }
    public string Value { get; }
    public string Category { get; }


    private static string GetGenericErrorDescription()
    {
        return Loc.Service.GetString("DataBox.KeyMetrics.Error.NotAvailable");
    }

    /// <summary>
    /// Only the first category is used. An empty list, None, or any value not listed below all map
    /// to the "Other" label.
    /// </summary>
    private static string GetCategoryDisplayName(IMetricDefinition metric)
    {
        // The guard keeps the Categories[0] lookup below from running on an empty list.
        if (!metric.Categories.Any())
        {
            return Loc.Service.GetString("DataBox.KeyMetrics.Category.Other");
        }
        
        var key = metric.Categories[0] switch
        {
            MetricCategoryEnum.None =>             "DataBox.KeyMetrics.Category.Other",
            MetricCategoryEnum.Timing =>           "DataBox.KeyMetrics.Category.Timing",
            MetricCategoryEnum.Force =>             "DataBox.KeyMetrics.Category.Force",
            MetricCategoryEnum.Pressure =>         "DataBox.KeyMetrics.Category.Pressure",
            MetricCategoryEnum.CenterOfPressure => "DataBox.KeyMetrics.Category.CenterOfPressure",
            MetricCategoryEnum.LaunchMonitor =>    "DataBox.KeyMetrics.Category.LaunchMonitor",
            MetricCategoryEnum.MotionCapture =>    "DataBox.KeyMetrics.Category.MotionCapture",
            MetricCategoryEnum.ShaftFitting =>     "DataBox.KeyMetrics.Category.ShaftFitting",
            MetricCategoryEnum.Torque =>           "DataBox.KeyMetrics.Category.Torque",
            _ =>                                   "DataBox.KeyMetrics.Category.Other",
        };

        // The key is resolved through the localization service, so the shown label depends on the
        // current language resources.
        return Loc.Service.GetString(key);
    }
}

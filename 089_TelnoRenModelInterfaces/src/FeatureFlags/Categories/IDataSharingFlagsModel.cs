namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories;

/// <summary>
/// Feature flags for data sharing (MCCollect) functionality.
/// Controls access to data sharing and research contribution features.
/// </summary>
public interface IDataSharingFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables the data sharing (MCCollect) functionality.
    /// Controls visibility of data sharing settings and "Learn More" options.
    /// </summary>
    IObservable<bool> IsEnabled { get; }
}

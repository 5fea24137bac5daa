/*
 * Disposable product-analytics collector with one argument-less async CollectAsync.
 */
namespace TelnoRen.Model.Interfaces.Analytics.Collect;

public interface IProductCollectAnalytics : IDisposable
{
    Task CollectAsync();
}

/*
 * Asynchronously collects device information for analytics and takes no input.
 */
namespace TelnoRen.Model.Interfaces.Analytics.Collect;

public interface IDeviceCollectAnalytics
{
    Task CollectInfoAsync();
}

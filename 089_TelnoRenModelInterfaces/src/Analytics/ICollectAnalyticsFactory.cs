/*
 * Disposable factory that hands out one collector per analytics area, from analysis through
 * feature usage. It also declares a separate async InitAsync.
 */
using TelnoRen.Model.Interfaces.Analytics.Collect;

namespace TelnoRen.Model.Interfaces.Analytics;

public interface ICollectAnalyticsFactory : IDisposable
{
    IAnalysisCollectAnalytics CreateForAnalysis();
    ICaptureCollectAnalytics CreateForCapture();
    IViewCollectAnalytics CreateForView();
    ISessionCollectAnalytics CreateForSession();
    IProductCollectAnalytics CreateForProduct();
    IDeviceCollectAnalytics CreateForDevice();
    IShareCollectAnalytics CreateForShare();
    ILoginCollectAnalytics CreateForLogin();
    IFeatureUsageCollectAnalytics CreateForFeatureUsage();
    Task InitAsync();
}

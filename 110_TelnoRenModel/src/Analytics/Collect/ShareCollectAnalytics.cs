/*
 * Sends a "share" analytics event carrying the share method, through CollectSafeAsync, so a failed
 * collect is logged and not thrown.
 */
using System.Diagnostics.CodeAnalysis;
using Firebase.Analytics.Dotnet.Sdk;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces.Analytics.Collect;

namespace TelnoRen.Model.Analytics.Collect;

public sealed class ShareCollectAnalytics : IShareCollectAnalytics
{
    private readonly IFirebaseAnalytics _firebaseAnalytics;

    public ShareCollectAnalytics([NotNull] IFirebaseAnalytics firebaseAnalytics)
    {
        _firebaseAnalytics = firebaseAnalytics;
    }

    public Task CollectMethodAsync(ShareCollectMethodEnum shareMethod)
    {
        return _firebaseAnalytics.CollectSafeAsync("share", AsyncCall);
        Task AsyncCall([NotNull] Builders.CollectRequestBuilder analytics)
        {
            return analytics
                .AddEvent("share", (details) =>
                {    
                    // The method value is the text GetDescription returns for the enum value, not
                    // the member name.
                    details.WithParam("method", shareMethod.GetDescription());
                }).CollectAsync();
        }
    }
}

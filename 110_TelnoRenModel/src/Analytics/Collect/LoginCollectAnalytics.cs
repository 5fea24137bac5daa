/*
 * Sends a "login" analytics event carrying the login method, through CollectSafeAsync, so a failed
 * collect is logged and not thrown.
 */
using System.Diagnostics.CodeAnalysis;
using Firebase.Analytics.Dotnet.Sdk;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces.Analytics.Collect;

namespace TelnoRen.Model.Analytics.Collect;

public sealed class LoginCollectAnalytics : ILoginCollectAnalytics
{
    private readonly IFirebaseAnalytics _firebaseAnalytics;

    public LoginCollectAnalytics([NotNull] IFirebaseAnalytics firebaseAnalytics)
    {
        _firebaseAnalytics = firebaseAnalytics;
    }

    public Task CollectMethodAsync(LoginCollectMethodEnum loginMethod)
    {
        return _firebaseAnalytics.CollectSafeAsync("login", AsyncCall);
        Task AsyncCall([NotNull] Builders.CollectRequestBuilder analytics)
        {
            return analytics
                .AddEvent("login", (details) =>
                {    
                    // The method value is the text GetDescription returns for the enum value, not
                    // the member name.
                    details.WithParam("method", loginMethod.GetDescription());
                }).CollectAsync();
        }
    }
}

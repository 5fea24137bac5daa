/*
 * Reports product user properties (version, branding, product name and trial state) under the
 * current user's id. It reports when CollectAsync is called and again on each license change,
 * because the constructor subscribes to the license service. Dispose removes that subscription
 * once.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Firebase.Analytics.Dotnet.Sdk;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Analytics.Collect;

public sealed class ProductCollectAnalytics : IProductCollectAnalytics, IDisposable
{
    private readonly IFirebaseAnalytics _firebaseAnalytics;
    private readonly ILicenseService _licenseService;
    private bool _isDisposed;
    private readonly GeneralSettings _settings;
    private readonly UserInfoHelper _userInfoHelper;

    public ProductCollectAnalytics([NotNull] IFirebaseAnalytics firebaseAnalytics, [NotNull] ILicenseService licenseService, [NotNull] GeneralSettings settings, UserInfoHelper userInfoHelper)
    {
        ArgumentNullException.ThrowIfNull(userInfoHelper);
        
        _firebaseAnalytics = firebaseAnalytics;
        _licenseService = licenseService;
        _settings = settings;
        _userInfoHelper = userInfoHelper;

        // This subscription keeps the instance reachable from the license service until Dispose
        // removes it.
        _licenseService.LicenseChanged += CollectOnLicenseChanged;
    }

    private void CollectOnLicenseChanged()
    {
        // The task is not awaited, so the event handler returns before the collect finishes.
        CollectAsync().ConfigureAwait(false);
    }

    public Task CollectAsync()
    {
        return _firebaseAnalytics.CollectSafeAsync("product", AsyncCall);
        Task AsyncCall([NotNull] Builders.CollectRequestBuilder analytics)
        {
            // The user id comes from the ObvaNexUsername setting, and product_trial is the bool's
            // "True" or "False" text.
            return analytics.AddUserProperties(_userInfoHelper.GetCurrentUserId(_settings.ObvaNexUsername),(details) =>
                {
                    details.With("product_version", ProductInformation.FormattedVersion)
                        .With("product_branding", CultureInfo.InvariantCulture.TextInfo.ToTitleCase(GetBranding()))
                        .With("product_type", ProductInformation.ProductName)
                        .With("product_trial", _licenseService.IsTrial().ToString());
                })
                .CollectAsync();
        }
    }

    /// <summary>
    /// Takes the first feature whose name starts with "BRANDING_" and whose value is "True",
    /// ignoring case. For example, "BRANDING_BLUE_SKY" gives "blue sky", which CollectAsync
    /// title-cases to "Blue Sky".
    /// </summary>
    private string GetBranding()
    {
        var branding = _licenseService.LicenseInformation.Features
            .FirstOrDefault(f =>
                f.Name.StartsWith("BRANDING_", StringComparison.OrdinalIgnoreCase) &&
                f.Value.Equals("True", StringComparison.OrdinalIgnoreCase))
            ?.Name
            .Replace("BRANDING_", "")
            .Replace("_", " ")
            .ToLower(CultureInfo.InvariantCulture);

        // A null result (no matching feature) or a name that is exactly "BRANDING_" falls back to
        // "No Branding".
        return !string.IsNullOrWhiteSpace(branding) ? branding : "No Branding";
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _licenseService.LicenseChanged -= CollectOnLicenseChanged;
        }
        finally
        {
            // Set in finally so a later Dispose returns early even if the unsubscribe threw.
            _isDisposed = true;
        }
    }
}

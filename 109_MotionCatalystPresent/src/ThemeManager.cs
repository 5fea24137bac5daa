/*
 * Holds the three product themes and a single, lazily built ThemeLoader that applies them to the
 * application's resources. The static constructor creates the theme definitions first, so they are
 * already set when the loader's Themes collection is filled. The loader is built on first access
 * through CurrentApp or SetProductModelAsync, which needs a running WPF Application.
 * SetProductModelAsync maps the model's product to one of the three themes and asks the loader to
 * switch to it.
 */
using System.Drawing;
using System.Reactive.Concurrency;
using System.Windows;
using MotionCatalyst.Present.Theming;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;

namespace MotionCatalyst.Present;

/// <summary>
/// Theming isn't complicated, but it is complex. 
/// To that end, the `ThemeLoader` is provided for simple setup,
/// and `CurrentApp` is a convenience shorthand to the object.
/// </summary>
public static class ThemeManager
{
    /// <summary>
    /// Lazy&lt;T&gt; runs this factory once; if Application.Current is null at that moment the
    /// factory throws, and by default the Lazy caches that exception for every later access.
    /// </summary>
    private static readonly Lazy<ThemeLoader> _currentApp = new(() =>
        new ThemeLoader(Application.Current.Resources)
        {
            Themes =
            {
                TelnoRen,
                MotionCatalyst,
                TorbetroStudio,
            }
        });

    private static IProductModel? _productModel;
    public static Task SetProductModelAsync(IProductModel productModel)
    {
        _productModel = productModel;
        // Reads the product value once, at call time, so a later change to it does not by itself
        // re-theme the app.
        return _currentApp.Value.SetThemeAsync(GetThemeForProduct(_productModel.Product.Value));
    }

    /// <summary>
    /// Unlisted enum values throw ArgumentOutOfRangeException rather than falling back to a default
    /// icon.
    /// </summary>
    public static Icon GetAppIcon(MotionCatalystLicense.LicenseProducts productType) =>
        productType switch
        {
            MotionCatalystLicense.LicenseProducts.MotionCatalyst => Properties.EmbeddedResources.MotionCatalyst,
            MotionCatalystLicense.LicenseProducts.TelnoRen => Properties.EmbeddedResources.TelnoRen,
            MotionCatalystLicense.LicenseProducts.TorbetroStudio => Properties.EmbeddedResources.Torbetro,
            _ => throw new ArgumentOutOfRangeException(nameof(productType), productType, null)
        };

    /// <summary>
    /// Same three-way mapping as GetAppIcon, returning the matching static definition; other values
    /// throw.
    /// </summary>
    private static ThemeDefinition GetThemeForProduct(MotionCatalystLicense.LicenseProducts productType) =>
        productType switch
        {
            MotionCatalystLicense.LicenseProducts.TelnoRen => TelnoRen,
            MotionCatalystLicense.LicenseProducts.MotionCatalyst => MotionCatalyst,
            MotionCatalystLicense.LicenseProducts.TorbetroStudio => TorbetroStudio,
            _ => throw new ArgumentOutOfRangeException(nameof(productType), productType, null),
        };

    public static ThemeDefinition TelnoRen { get; private set; }
    public static ThemeDefinition MotionCatalyst { get; private set; }
    public static ThemeDefinition TorbetroStudio { get; private set; }

    public static ThemeLoader CurrentApp => _currentApp.Value;

    static ThemeManager()
    {
        MotionCatalyst = new ThemeDefinition(
            name: nameof(MotionCatalyst),
            source: new($"pack://application:,,,/MotionCatalyst.Present;component/Resources/Theme.MotionCatalyst.xaml", UriKind.Absolute));

        TelnoRen = new ThemeDefinition(
            name: nameof(TelnoRen),
            source: new($"pack://application:,,,/MotionCatalyst.Present;component/Resources/Theme.TelnoRen.xaml", UriKind.Absolute));

        // Unlike the other two, the display name here is a literal with a space rather than
        // nameof.
        TorbetroStudio = new ThemeDefinition(
            name: "Torbetro Studio",
            source: new($"pack://application:,,,/MotionCatalyst.Present;component/Resources/Theme.TorbetroStudio.xaml", UriKind.Absolute));
    }
}

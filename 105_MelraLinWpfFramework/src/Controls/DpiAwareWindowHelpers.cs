using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Windows;
using System.Xml.Linq;
using MotionCatalyst.Logging;

namespace MelraLin.WpfFramework.Controls;

/// <summary>
/// Helper for supporting apps without ThreadDpiAwarenessContext.
/// The apps should support per monitor v2 dpi awareness for its dpi aware windows.
/// </summary>
public static class DpiAwareWindowHelpers
{
    /// <summary>
    /// Read once per process, and every check below compares against this cached OS version.
    /// </summary>
    private static readonly Version _ver = Environment.OSVersion.Version;

    /// <summary>
    /// Gets whether the current OS supports Per Monitor DPI awareness or not.
    /// </summary>
    public static bool IsRedstoneOneOrNewer => new Version(10, 0, 14393) <= _ver;

    /// <summary>
    /// Gets the Version of the Application's target framework.
    /// </summary>
    public static Version GetFrameworkVersion() => GetFrameworkVersion(Assembly.GetCallingAssembly());

    /// <summary>
    /// Gets the Version of the given Window's target framework.
    /// </summary>
    /// <param name="window">Window to check framework version.</param>
    public static Version GetFrameworkVersion(Window window) => window == null ? null : GetFrameworkVersion(Assembly.GetAssembly(window.GetType()));

    /// <summary>
    /// Gets the Version of the given Assembly's target framework.
    /// </summary>
    /// <param name="assembly">Assembly to check framework version.</param>
    public static Version GetFrameworkVersion(Assembly assembly)
    {
        // Only the first TargetFrameworkAttribute is read. A null assembly, or one without the
        // attribute, yields null. For ".NETCoreApp,Version=v10.0" the result is 10.0.
        var attrib = assembly?.GetCustomAttributes(typeof(TargetFrameworkAttribute), false)?.FirstOrDefault() as TargetFrameworkAttribute;
        return attrib == null ? null : new FrameworkName(attrib.FrameworkName).Version;
    }

    /// <summary>
    /// Gets whether the given window supports Per Monitor scaling.
    /// </summary>
    /// <param name="window">Window to check.</param>
    public static bool IsPerMonitorScalingSupported(this Window window)
    {
        ArgumentNullException.ThrowIfNull(window);

        if (!IsRedstoneOneOrNewer)
            return false;

        // An explicit DoNotScaleForDpiChanges switch in the exe config wins over the
        // framework-version rule. True means scaling is blocked.
        var blockDpiChange = GetDoNotScaleForDpiChanges(window);
        if (blockDpiChange.HasValue)
            return !blockDpiChange.Value;

        var frameworkVersion = GetFrameworkVersion(window);
        // A missing framework version counts as supported. Otherwise 10.0 passes and 4.6.1 fails
        // against 4.6.2.
        return frameworkVersion == null || new Version(4, 6, 2) <= frameworkVersion;
    }

    private static bool? GetDoNotScaleForDpiChanges(Window window)
    {
        var assembly = Assembly.GetAssembly(window.GetType());
        string? exePath = null;
        if (assembly == null)
            return null;

        try
        {
            var uriBuilder = new UriBuilder(assembly.Location);
            // UriBuilder.Path is escaped, so unescape it to get a usable file path, for example
            // %20 back to a space.
            exePath = Uri.UnescapeDataString(uriBuilder.Path);
        }
        catch (Exception ex)
        {
            Log.Present.Error(ex, "Failed to get do-scale for dpi changes");
        }

        try
        {
            // Any failure opening or parsing the config, including duplicate elements hit by
            // SingleOrDefault, reads as no setting.
            return exePath != null ? GetDoNotScaleForDpiChanges(ConfigurationManager.OpenExeConfiguration(exePath)) : null;
        }
        catch { return null; }
    }

    private static bool? GetDoNotScaleForDpiChanges(Configuration config)
    {
        var runtimeRawXml = config.GetSection("runtime")?.SectionInformation.GetRawXml();
        if (runtimeRawXml == null)
            return null;

        var parsedXml = XDocument.Parse(runtimeRawXml);

        var switchOverridesValueAttribute = parsedXml
            .Descendants()
            .SingleOrDefault(x => x.Name.LocalName.Equals("AppContextSwitchOverrides", StringComparison.OrdinalIgnoreCase))
            ?.Attributes()
            .SingleOrDefault(x => x.Name.LocalName.Equals("value", StringComparison.OrdinalIgnoreCase));

        // Only a single key=value pair is recognised.
        // "Switch.System.Windows.DoNotScaleForDpiChanges=true" gives true, while a value listing
        // several switches splits into more than two parts and reads as unset.
        var keyValue = switchOverridesValueAttribute?.Value.Split('=').Select(x => x.Trim()).ToArray();

        if (keyValue?.Length != 2)
            return null;

        if (!keyValue[0].Equals("Switch.System.Windows.DoNotScaleForDpiChanges", StringComparison.OrdinalIgnoreCase))
            return null;

        return bool.TryParse(keyValue[1], out var blockDpiChange) ? blockDpiChange : null;
    }
}

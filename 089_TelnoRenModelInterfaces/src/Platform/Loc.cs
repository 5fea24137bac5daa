using System;

namespace TelnoRen.Model.Interfaces.Platform;

/// <summary>
/// Process-wide accessor for XAML bindings: <c>Text="{Binding Source={x:Static platform:Loc.Service}, Path=[Key]}"</c>.
/// Initialize once at app startup before any XAML is loaded.
/// </summary>
public static class Loc
{
    private static ILocalizationService? _service;

    /// <summary>
    /// Throws instead of returning null so a binding used before Initialize fails loudly.
    /// </summary>
    public static ILocalizationService Service =>
        _service ?? throw new InvalidOperationException(
            "Loc.Service has not been initialized. Call Loc.Initialize() at application startup.");

    /// <summary>
    /// A null service is rejected, but calling this again replaces the earlier service.
    /// </summary>
    public static void Initialize(ILocalizationService service)
        => _service = service ?? throw new ArgumentNullException(nameof(service));
}

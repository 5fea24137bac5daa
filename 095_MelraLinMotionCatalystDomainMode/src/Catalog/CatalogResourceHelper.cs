using System.Reflection;
using System.Text.Json;

namespace MelraLin.MotionCatalyst.DomainModel.Catalog;

/// <summary>
/// Provides platform-independent access to embedded catalog resources.
/// </summary>
internal static class CatalogResourceHelper
{
    /// <summary>
    /// Hardcoded LogicalName values keyed by (SubPath, FileName).
    /// These MUST match the LogicalName elements in the .csproj EmbeddedResource items.
    /// </summary>
    private static readonly Dictionary<(string SubPath, string FileName), string> LogicalNames = new()
    {
        { ("Sports", "sports.json"), "Foundation.Catalog.Sports" },
        { ("Activities", "activities.json"), "Foundation.Catalog.Activities" },
        { ("Bookmarks", "bookmarks.json"), "Foundation.Catalog.Bookmarks" },
    };

    /// <summary>
    /// Unregistered pairs throw rather than guessing a manifest name, because the name must match
    /// the project's LogicalName exactly.
    /// </summary>
    private static string GetResourceName(string subPath, string fileName)
    {
        var key = (subPath, fileName);
        if (LogicalNames.TryGetValue(key, out var logicalName))
            return logicalName;
        throw new KeyNotFoundException(
            $"No LogicalName registered for catalog resource '{subPath}/{fileName}'. " +
            $"Add a <LogicalName> element in the .csproj EmbeddedResource item and register it in CatalogResourceHelper.LogicalNames.");
    }

    /// <summary>
    /// Gets the content of an embedded resource synchronously.
    /// </summary>
    /// <param name="anchorType">Any type defined in the assembly containing the embedded resource</param>
    /// <param name="subPath">Subdirectory path within the assembly containing the resource file (e.g., "Sports")</param>
    /// <param name="fileName">Name of the resource file (e.g., "sports.json")</param>
    /// <returns>The content of the resource file as a string</returns>
    public static string GetEmbeddedResourceSync(Type anchorType, string subPath, string fileName)
    {
        var assembly = anchorType.Assembly;
        var resourceName = GetResourceName(subPath, fileName);

        // GetManifestResourceStream returns null for an unknown name, which becomes
        // FileNotFoundException here.
        using var stream = assembly.GetManifestResourceStream(resourceName)
            ?? throw new FileNotFoundException($"Embedded resource not found: {resourceName}");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Gets the content of an embedded resource using the catalog's manifest resource name.
    /// </summary>
    /// <param name="anchorType">Any type defined in the assembly containing the embedded resource</param>
    /// <param name="subPath">Subdirectory path within the assembly containing the resource file (e.g., "Sports")</param>
    /// <param name="fileName">Name of the resource file (e.g., "sports.json")</param>
    /// <returns>The content of the resource file as a string</returns>
    public static async Task<string> GetEmbeddedResource(Type anchorType, string subPath, string fileName)
    {
        var assembly = anchorType.Assembly;
        var resourceName = GetResourceName(subPath, fileName);

        // The stream is disposed after the reader has finished, since using declarations release
        // in reverse order.
        await using var stream = assembly.GetManifestResourceStream(resourceName)
            ?? throw new FileNotFoundException($"Embedded resource not found: {resourceName}");
        
        using var reader = new StreamReader(stream);
        // ConfigureAwait(false) lets the rest continue without returning to the caller's context.
        return await reader.ReadToEndAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Gets default JSON serialization options for catalog JSON.
    /// </summary>
    public static readonly JsonSerializerOptions JsonOptions = new()
    {
        ReadCommentHandling = JsonCommentHandling.Skip
    };
}

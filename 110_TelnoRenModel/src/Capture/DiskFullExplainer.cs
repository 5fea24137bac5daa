/*
 * Gives the localized title and body for a recording that could not be saved because the disk is
 * full. Each text is a key with an English fallback, resolved through Loc.Service.GetString.
 */
using TelnoRen.Model.Interfaces.Platform;

namespace TelnoRen.Model.Capture;

/// <summary>Player-facing text for a failed recording save (disk full).</summary>
public static class DiskFullExplainer
{
    internal static (string Key, string English) TitleMap => ("Capture.DiskFull.Title", "Not enough disk space");
    internal static (string Key, string English) BodyMap => (
        "Capture.DiskFull.Body",
        "The recording could not be saved because the disk is full. Free up disk space, then try again.");

    public static string Title { get { var (k, e) = TitleMap; return Loc.Service.GetString(k, e); } }

    public static string Describe()
    {
        var (k, e) = BodyMap;
        return Loc.Service.GetString(k, e);
    }
}

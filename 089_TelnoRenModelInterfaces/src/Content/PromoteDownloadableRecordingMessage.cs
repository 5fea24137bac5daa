namespace TelnoRen.Model.Interfaces.Content;

/// <summary>
/// The user has tapped to download a previously-unplayed recording.
/// </summary>
public sealed record PromoteDownloadableRecordingMessage;

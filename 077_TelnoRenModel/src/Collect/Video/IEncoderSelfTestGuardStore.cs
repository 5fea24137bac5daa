namespace TelnoRen.Model.Collect.Video;

/// <summary>
/// Durable marker-file store used by the encoder self-test crash guard.
///
/// Each marker is a tiny text file that a self-test writes to disk BEFORE touching
/// a codec / GPU encode path and removes AFTER. If the process dies between those
/// two points (Windows error dialog, pull-the-plug, BSOD, Alt+F4, KILL) the marker
/// remains on disk, and the next launch can read it and quarantine the culpable
/// {profile, adapter} combination — guaranteeing the failure never repeats.
///
/// Writes MUST be durable (FlushToDisk=true) so they survive abrupt termination.
/// </summary>
public interface IEncoderSelfTestGuardStore
{
    /// <summary>
    /// Read a marker file's contents. Returns an empty string if the file does not exist.
    /// </summary>
    string Read(string fileName);

    /// <summary>
    /// Write a marker file. Implementations MUST ensure the write is flushed to
    /// disk before returning so the data survives crashes / power loss.
    /// </summary>
    void Write(string fileName, string content);

    /// <summary>
    /// Delete a marker file. Swallows "file not found" — the marker's absence is
    /// semantically equivalent to "no pass in flight."
    /// </summary>
    void Delete(string fileName);
}

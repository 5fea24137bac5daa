using MelraLin.MotionCatalyst.DomainModel.Content;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace TelnoRen.Model.Tasks.Contents;

/// <summary>
/// Downloads and installs a component: a zip is extracted into the components or data directory, any other file is moved to its destination.
/// Zip content rolls out as whole files, so extraction overwrites existing files and never deletes others.
/// </summary>
public sealed class DownloadableComponentTask(DownloadableComponentItem item, IApplicationPaths applicationPaths, TelnoRen.Model.Interfaces.Content.IDownloadableContentService downloadableContentService)
    : DownloadableContentBaseTask(item, applicationPaths, downloadableContentService)
{
    private readonly IApplicationPaths _applicationPaths = applicationPaths;
    private DownloadableComponentItem _item = item;

    public override TelnoRen.Model.Interfaces.TaskType Type => TelnoRen.Model.Interfaces.TaskType.DownloadableComponent;
    public string BlobName => _item.BlobName;

    /// <summary>The size the content manifest promises for this component.</summary>
    internal long ExpectedSize => _item.Size;

    /// <summary>The SHA-256 the content manifest promises for this component.</summary>
    internal string? ExpectedSha256 => _item.Sha256;

    protected override async Task PostDownloadAsync()
    {
        ChangeStatus("Installing component");

        // Size is checked before the hash so a cut-off file fails without being hashed. Either
        // check deletes the file and throws, which skips everything below.
        VerifyComponentSize(DownloadFilePath);
        await VerifyComponentSha256Async(DownloadFilePath).ConfigureAwait(false);

        // Only an exact, case-sensitive "components" selects the components directory; any other
        // value, null included, installs into the data directory.
        var destinationDir = _item.DestinationPath == "components"
            ? _applicationPaths.ComponentsDir.ToString()
            : _applicationPaths.DataDir.ToString();

        if (!Directory.Exists(destinationDir))
        {
            Directory.CreateDirectory(destinationDir);
        }

        try
        {
            // The extension test ignores case, so "pack.ZIP" is extracted too. Every other file is
            // moved as a whole.
            if (System.IO.Path.GetExtension(_item.BlobName)?.Equals(".zip", StringComparison.OrdinalIgnoreCase) == true)
            {
                ChangeStatus("Extracting component");
                // Extraction runs on the thread pool to keep the caller free. Existing files are
                // overwritten, and files not in the archive are left in place.
                await Task.Run(() => ZipFile.ExtractToDirectory(DownloadFilePath, destinationDir, overwriteFiles: true));
                Log.Model.Info($"Extracted component {_item.Title} to {destinationDir}");
                // The archive is removed only after extraction succeeds. If extraction throws, the
                // download stays on disk.
                if (File.Exists(DownloadFilePath))
                {
                    File.Delete(DownloadFilePath);
                }
            }
            else
            {
                var destinationFile = System.IO.Path.Combine(destinationDir, System.IO.Path.GetFileName(_item.BlobName));
                // File.Move without overwrite throws when the target exists, so the old file is
                // deleted first.
                if (File.Exists(destinationFile))
                {
                    File.Delete(destinationFile);
                }
                File.Move(DownloadFilePath, destinationFile);
                Log.Model.Info($"Installed component {_item.Title} to {destinationFile}");
            }

            ChangeStatus("Component installed");
        }
        catch (Exception e)
        {
            // The error is logged and rethrown so the caller still sees the failure.
            Log.Model.Error(e, $"Failed to install component {_item.Title} to {_item.DestinationPath}");
            throw;
        }
    }

    /// <summary>
    /// Rejects a downloaded component whose size on disk does not match the promised
    /// byte count; a transfer that stalled, was cut off or got corrupted must never be
    /// extracted over the installation. The file is deleted so a retry starts clean.
    /// </summary>
    /// <exception cref="InvalidDataException">The component size does not match the manifest.</exception>
    internal void VerifyComponentSize(string filePath)
    {
        // A size of zero or less turns the check off. A missing file also returns here without an
        // error.
        if (_item.Size <= 0 || !File.Exists(filePath))
        {
            return;
        }

        var actual = new FileInfo(filePath).Length;
        if (actual != _item.Size)
        {
            File.Delete(filePath);
            Log.Model.Warn($"Download of component {_item.Title} rejected: {actual} bytes on disk, {_item.Size} expected.");
            throw new InvalidDataException(
                $"Downloaded component {_item.Title} is {actual} bytes but {_item.Size} was expected; the transfer was incomplete or corrupt.");
        }
    }

    /// <summary>
    /// Rejects a downloaded component whose SHA-256 does not match the manifest, so a
    /// transfer corrupted in transit or swapped at the storage exit is never installed.
    /// The file is deleted so a retry re-downloads it.
    /// </summary>
    /// <exception cref="InvalidDataException">The component hash does not match the manifest.</exception>
    internal async Task VerifyComponentSha256Async(string filePath)
    {
        if (string.IsNullOrEmpty(_item.Sha256))
        {
            Log.Model.Warn($"No SHA-256 provided for component {_item.Title}; installing with size-only verification.");
            return;
        }

        // A missing file returns quietly, as in the size check.
        if (!File.Exists(filePath))
        {
            return;
        }

        // The manifest hash is lower-cased before validation and before the ordinal comparison
        // below.
        var expected = _item.Sha256.ToLowerInvariant();
        if (!Sha256FileVerifier.IsValidSha256(expected))
        {
            // A malformed manifest hash can never be matched, so the download is discarded as it
            // would be on a mismatch.
            File.Delete(filePath);
            Log.Model.Warn($"Download of component {_item.Title} rejected: the content manifest has a malformed SHA-256.");
            throw new InvalidDataException(
                $"Component {_item.Title} has a malformed SHA-256 in the content manifest; refusing to install.");
        }

        var actual = await Sha256FileVerifier.ComputeAsync(filePath).ConfigureAwait(false);
        if (!string.Equals(actual, expected, StringComparison.Ordinal))
        {
            File.Delete(filePath);
            Log.Model.Warn($"Download of component {_item.Title} rejected: SHA-256 {actual} does not match the expected {expected}.");
            throw new InvalidDataException(
                $"Downloaded component {_item.Title} failed SHA-256 verification; the transfer was corrupted or tampered with.");
        }
    }
}

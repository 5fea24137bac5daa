using System.IO.Compression;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.BrisaVo;

/// <summary>
/// Reads which plate serials a crate's calibrations say were measured
/// together. BrisaVo names each calibration file for the pair it was
/// measured as — `SerialA_SerialB-4900.A.zip` — so the names serve as
/// cross-checks for the pairing.
/// </summary>
public sealed class BrisaVoCalibrationPlatePairs : IBrisaVoPlatePairs
{
    private readonly DirectoryInfo _brisaVoCalibrationDir;
    private readonly Func<DirectoryInfo, IEnumerable<FileInfo>> _listZipFiles;

    /// <summary>Each unreadable calibration file is logged once.</summary>
    private readonly HashSet<string> _loggedUnreadable =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A missing calibration folder is logged only once.
    /// </summary>
    private bool _loggedFolderFailure;

    public BrisaVoCalibrationPlatePairs(
        DirectoryInfo hardwareCalibrationDir
    ) : this(hardwareCalibrationDir, dir => dir.EnumerateFiles("*.zip"))
    {
    }

    internal BrisaVoCalibrationPlatePairs(
        DirectoryInfo hardwareCalibrationDir,
        Func<DirectoryInfo, IEnumerable<FileInfo>> listZipFiles
    )
    {
        ArgumentNullException.ThrowIfNull(hardwareCalibrationDir);
        ArgumentNullException.ThrowIfNull(listZipFiles);

        // Calibrations are looked up in a "BrisaVo" subfolder, not in the given directory itself.
        _brisaVoCalibrationDir = new DirectoryInfo(
            Path.Combine(hardwareCalibrationDir.FullName, "BrisaVo")
        );
        _listZipFiles = listZipFiles;
    }

    /// <summary>
    /// Reads the pairings from the names of the .mxd files inside the calibration zips. A missing
    /// folder is an installation without calibration (<see cref="BrisaVoKnownPlatePairs.None"/>); a
    /// folder or zip that cannot be read leaves the reading incomplete.
    /// </summary>
    public BrisaVoKnownPlatePairs GetKnownPairs()
    {
        List<FileInfo> zipFiles;
        try
        {
            zipFiles = _listZipFiles(_brisaVoCalibrationDir).ToList();
        }
        catch (Exception ex) when (ex is
            DirectoryNotFoundException or
            IOException or
            UnauthorizedAccessException
        )
        {
            if (!_loggedFolderFailure)
            {
                _loggedFolderFailure = true;
                Log.Collect.Info($"Could not list BrisaVo calibrations in {_brisaVoCalibrationDir.FullName}: {ex.Message}");
            }

            return ex is DirectoryNotFoundException
                ? BrisaVoKnownPlatePairs.None
                : BrisaVoKnownPlatePairs.Unknown;
        }

        var names = new List<string>();
        var isComplete = true;
        foreach (var zipFile in zipFiles)
        {
            if (!TryReadMxdName(zipFile, out var mxdName, out var error))
            {
                isComplete = false;
                if (_loggedUnreadable.Add(zipFile.FullName))
                    Log.Collect.Warn(error, $"Could not read BrisaVo calibration {zipFile.FullName}");
                continue;
            }

            if (mxdName != null)
                names.Add(mxdName);
        }

        var pairs = PairsFromCalibrationFileNames(names);
        return isComplete ? pairs : new BrisaVoKnownPlatePairs(pairs.Pairs, isComplete: false);
    }

    /// <summary>
    /// Collects the distinct serial pairs named by the calibration file names,
    /// each ordered low to high.
    /// </summary>
    internal static BrisaVoKnownPlatePairs PairsFromCalibrationFileNames(
        IEnumerable<string> calibrationFileNames
    )
    {
        ArgumentNullException.ThrowIfNull(calibrationFileNames);

        var pairs = new HashSet<(int Left, int Right)>();
        // Names that do not yield exactly two serials are skipped, and so are self-pairs such as
        // 5_5.
        foreach (var fileName in calibrationFileNames)
        {
            var serials = PressurePadStreamerBrisaVo
                .ParseSerialsFromCalibrationFileName(fileName)
                .ToList();
            if (serials.Count == 2 && serials[0] != serials[1])
            {
                // Ordering each pair low to high lets the set drop duplicates. Example: 12_7 and
                // 7_12 both become (7, 12).
                pairs.Add((
                    Math.Min(serials[0], serials[1]),
                    Math.Max(serials[0], serials[1])
                ));
            }
        }

        // The reading counts as complete even when no name gives a pair, so an empty result means
        // none found, not unknown.
        return new BrisaVoKnownPlatePairs(pairs.ToList(), isComplete: true);
    }

    /// <summary>
    /// Reads the name of the zip's only .mxd entry; null when there is none
    /// or more than one, or when the archive is invalid or has vanished.
    /// </summary>
    /// <returns>False when the archive itself could not be read.</returns>
    private static bool TryReadMxdName(
        FileInfo zipFile,
        out string? mxdName,
        out Exception? error
    )
    {
        mxdName = null;
        error = null;

        try
        {
            using var archive = ZipFile.OpenRead(zipFile.FullName);
            var mxdEntries = archive.Entries
                .Where(e => e.Name.EndsWith(
                    ".mxd",
                    StringComparison.OrdinalIgnoreCase
                ))
                .ToList();
            // Zero or several .mxd entries leave the name null, but the archive still counts as
            // read.
            mxdName = mxdEntries.Count == 1 ? mxdEntries[0].Name : null;
            return true;
        }
        #region handle exceptions honestly
        // the archive is invalid, or the file vanished between discovery and this read
        catch (Exception ex) when (ex is
            InvalidDataException or
            FileNotFoundException or
            DirectoryNotFoundException
        )
        {
            // A corrupt or vanished file counts as read with no name, so the caller does not
            // report it as a read failure.
            return true;
        }
        // the archive could not be read at all (e.g. locked)
        catch (Exception ex) when (ex is
            IOException or
            UnauthorizedAccessException
        )
        {
            // Locked or denied files return the error, so the caller can tell an unreadable
            // archive from one without a name.
            error = ex;
            return false;
        }
        #endregion
    }
}

/*
 * Groups the result of loading a definition file with the installed file and an optional serial
 * mismatch, which stays null when none is passed.
 */
using System.IO;

namespace MelraLin.Collect.Core.PressurePad;

public sealed class DefinitionFileInfo(
    LoadDefinitionFileResult loadResult,
    FileInfo installedFile,
    DefinitionFileMismatch? mismatch = null)
{
    public readonly DefinitionFileMismatch? Mismatch = mismatch;
    public readonly FileInfo InstalledFile = installedFile;
    public readonly LoadDefinitionFileResult LoadResult = loadResult;
}

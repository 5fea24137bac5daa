/*
 * Immutable outcome of installing a definition file: a result type plus an optional destination
 * file, exception and mismatch.
 */
using System;
using System.IO;

namespace MelraLin.Collect.Core.PressurePad;

public sealed class InstallDefinitionFileResult
{
    public readonly InstallDefinitionFileResultType Result;
    public readonly Exception? Exception;
    public readonly FileInfo? DestinationFileInfo;
    public readonly DefinitionFileMismatch? Mismatch;

    public InstallDefinitionFileResult(
        InstallDefinitionFileResultType result,
        FileInfo? destinationFileInfo = null,
        Exception? exception = null,
        DefinitionFileMismatch? mismatch = null)
    {
        // Only the result type is required; the other three stay null unless supplied.
        Mismatch = mismatch;
        Result = result;
        Exception = exception;
        DestinationFileInfo = destinationFileInfo;
    }
}

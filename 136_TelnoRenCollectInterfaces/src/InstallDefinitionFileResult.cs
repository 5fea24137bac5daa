/*
 * Immutable record of a definition file install: the outcome type, the destination file and an
 * optional exception.
 */
using System;
using System.IO;

namespace TelnoRen.Collect.Interfaces
{
    public class InstallDefinitionFileResult
    {
        public readonly InstallDefinitionFileResultType Result;
        public readonly Exception Exception;
        public readonly FileInfo DestinationFileInfo;

        /// <summary>
        /// The exception argument defaults to null, so Exception stays null when the caller passes
        /// none.
        /// </summary>
        public InstallDefinitionFileResult(InstallDefinitionFileResultType result, FileInfo destinationFileInfo, Exception exception = null)
        {
            Result = result;
            Exception = exception;
            DestinationFileInfo = destinationFileInfo;
        }
    }
}

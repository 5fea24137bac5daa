/*
 * Pairs the result of loading a definition file with the installed file it belongs to; both are
 * fixed at construction.
 */
using System.IO;

namespace TelnoRen.Collect.Interfaces
{
    public class DefinitionFileInfo
    {
        public readonly FileInfo InstalledFile;
        public readonly LoadDefinitionFileResult LoadResult;

        public DefinitionFileInfo(LoadDefinitionFileResult loadResult, FileInfo installedFile)
        {
            InstalledFile = installedFile;
            LoadResult = loadResult;
        }
    }
}

/*
 * Outcome of an import: the ids of the imported takes and the paths of the files that failed to
 * import.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public sealed class ImportPleaseWaitResult
    {
        public System.Collections.Generic.List<System.Int32> ImportedTakeIds { get; }
        public System.Collections.Generic.List<System.String> FailedToImportFilePaths { get; }

        /// <summary>
        /// Both lists are required, and a null argument throws ArgumentNullException naming that
        /// parameter. Empty lists are accepted. The lists are stored by reference, so later changes
        /// by the caller show through the getter-only properties.
        /// </summary>
        public ImportPleaseWaitResult(System.Collections.Generic.List<System.Int32> importedTakeIds, System.Collections.Generic.List<System.String> failedToImportFilePaths)
        {
            this.ImportedTakeIds = importedTakeIds ?? throw new System.ArgumentNullException(nameof(importedTakeIds));
            this.FailedToImportFilePaths = failedToImportFilePaths ?? throw new System.ArgumentNullException(nameof(failedToImportFilePaths));
        }
    }
}

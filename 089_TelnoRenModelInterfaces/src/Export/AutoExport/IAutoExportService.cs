using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace TelnoRen.Model.Interfaces.Export.AutoExport
{
    /// <summary>
    /// Unified service for auto-exporting files to a configured folder.
    /// Handles all export types (CSV, MP4, raw data, GIPP) with consistent history tracking.
    /// GIPP is always enabled; the files are small and valuable for customer review.
    /// </summary>
    public interface IAutoExportService
    {
        /// <summary>
        /// Auto-exports a take to the configured folder.
        /// </summary>
        Task<AutoExportResult> ExportAsync(Take take, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets whether auto-export is enabled (has folder configured and at least one file type enabled).
        /// </summary>
        bool IsEnabled { get; }
    }
}

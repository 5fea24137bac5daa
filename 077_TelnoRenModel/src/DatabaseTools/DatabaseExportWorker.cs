/*
 * Exports a set of takes, chosen by ID, from the database to a folder, either as video files or as
 * take files. Each take ID is one work item. ProcessWorkItemAsync loads the take with its video
 * and data inside a read-only unit of work and picks the target folder. It then hands the take to
 * VideoExporter or TakeExporter, according to the ExportAs value fixed at construction. A missing
 * take, a missing student name when subfolders are on, or a failed take export throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.Export;

namespace TelnoRen.Model.DatabaseTools
{
    public sealed class DatabaseExportWorker : DatabaseWorker<int, Take>, IDatabaseExportWorker
    {
        /// <summary>
        /// Root output folder. When _exportToStudentSubFolder is set, each take goes into a
        /// subfolder named after its student's full name.
        /// </summary>
        private readonly DirectoryInfo _outputDirPath;
        private readonly ExportAs _exportAs;
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Left false by the params constructor, so only the IList constructor can turn on
        /// per-student subfolders.
        /// </summary>
        private readonly bool _exportToStudentSubFolder;

        public enum ExportAs
        {
            VideoFiles,
            TakeFiles
        }

        /// <summary>
        /// Rejects a null or empty ID list up front, so a worker is never built with nothing to
        /// export. The params form lets callers pass IDs inline.
        /// </summary>
        public DatabaseExportWorker(DirectoryInfo outputDirPath, ExportAs exportAs, IUnitOfWork unitOfWork, params int[] takeIdsToExport) : base(true)
        {
            ArgumentNullException.ThrowIfNull(takeIdsToExport, nameof(takeIdsToExport));
            if (takeIdsToExport.Length == 0)
                throw new ArgumentException("Cannot be empty.", nameof(takeIdsToExport));
            _exportAs = exportAs;
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _outputDirPath = outputDirPath ?? throw new ArgumentNullException(nameof(outputDirPath));
            WorkItems = takeIdsToExport;
        }

        public DatabaseExportWorker(DirectoryInfo outputDirPath, ExportAs exportAs, IUnitOfWork unitOfWork,
            bool exportToStudentSubFolder,
            IList<int> takeIdsToExport)
            : base(true)
        {
            ArgumentNullException.ThrowIfNull(takeIdsToExport, nameof(takeIdsToExport));
            if (takeIdsToExport.Count == 0)
                throw new ArgumentException("Cannot be empty.", nameof(takeIdsToExport));
            _exportAs = exportAs;
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _exportToStudentSubFolder = exportToStudentSubFolder;
            _outputDirPath = outputDirPath ?? throw new ArgumentNullException(nameof(outputDirPath));
            WorkItems = takeIdsToExport;
        }

        protected override Task<Take> ProcessWorkItemAsync(int takeId)
        {
            return _unitOfWork.DoReadOnlyAsync(ctx =>
            {
                // This runs inside DoReadOnlyAsync, so nothing about the take is written back. The
                // loaded take is the item's result.
                var take = ctx.GetTakeWithVideoAndData(takeId);
                if (take is null) throw new NullReferenceException($"Take with ID {takeId} not found.");
                DirectoryInfo directory;
                if (_exportToStudentSubFolder)
                {
                    // Subfolder export needs the take's session and its student's full name;
                    // without them the item cannot be placed and throws.
                    if (take.Session?.Student.FullName is null)
                        throw new NullReferenceException();
                    // For example, an output root of C:\Out and a student full name of X Y gives
                    // C:\Out\X Y.
                    directory = new DirectoryInfo(Path.Combine(_outputDirPath.FullName, take.Session.Student.FullName));
                }
                else
                {
                    directory = _outputDirPath;
                }
                switch (_exportAs)
                {
                    case ExportAs.VideoFiles:
                        VideoExporter.ExportVideo(take, directory);
                        break;
                    case ExportAs.TakeFiles:
                        Exception? exportFailure = null;
                        // TakeExporter reports failure by returning null. The onFailed callback
                        // captures the cause so the thrown exception can carry it; the cause stays
                        // null if the callback was never invoked.
                        if (TakeExporter.Export(take, directory, onFailed: e => exportFailure = e) == null)
                            throw new TakeExportFailedException(takeId, exportFailure);
                        break;
                    default:
                        //not likely.
                        throw new NotImplementedException("ExportAs: " + _exportAs);
                }
                return take;
            });
        }

        protected override void OnCancel()
        {
            // Cancelling an export deletes nothing, so files already written for earlier items
            // stay in the output folder.
            return;
        }
    }
}

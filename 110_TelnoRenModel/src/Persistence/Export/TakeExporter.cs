/*
 * Packages a take into a zip archive holding its serialized export DTO and the hardware data files
 * it references. The folder overload picks a default file name and hands off to the file overload.
 * That overload settles any existing file, maps the take to the DTO, and writes it as an indented
 * UTF-8 XML entry named data.xml. It then copies in each referenced file that exists on disk as a
 * further entry. A declined overwrite or a failed write is reported through a log entry or dialog
 * and a null return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Take.Export.Dto.v15;
using MelraLin.WPF.Dialogs;
using MotionCatalyst.Logging;
using TelnoRen.Model.Persistence.FileStorage;
using Take = MelraLin.MotionCatalyst.DomainModel.Entities.Take;

namespace TelnoRen.Model.Persistence.Export
{
    public static class TakeExporter
    {
        // This value is used to easily identify which take export version the backup import is trying to import.
        // If any changes is made to the Export DTOs or the Domain entities (e.g., adding new properties), this version needs to be bumped to 
        // denote that more recent take export version.
        public const int CurrentTakeExportVersion = 15;

        public static FileInfo Export(Take take, DirectoryInfo saveFolderPath, string filename = null, TakeExporterOptions options = null)
        {
            ArgumentNullException.ThrowIfNull(take);
            ArgumentNullException.ThrowIfNull(saveFolderPath);

            Log.Model.Info("Starting export of take #" + take.id + " to path: " + saveFolderPath);

            // A null or empty name falls back to the storage service's take file name plus .take,
            // placed inside the given folder.
            if (string.IsNullOrEmpty(filename))
            {
                filename = FileStorageService.GetTakeFileName(take) + ".take";
            }

            var destinationFile = new FileInfo(Path.Combine(saveFolderPath.FullName, filename));
            return Export(take, destinationFile, options);
        }

        public static FileInfo Export(Take take, FileInfo destinationFile, TakeExporterOptions options = null)
        {
            options ??= new TakeExporterOptions();

            // Returns null when the user declines to overwrite or writing the archive fails; with
            // OverwriteAutomatically no overwrite dialog is shown.
            if (File.Exists(destinationFile.FullName))
            {
                if (!options.OverwriteAutomatically &&
                    MessageDialog.Current.ShowQuestionDialog(
                        null,
                        "File exists",
                        "File '" + destinationFile.Name + "' already exists, overwrite?") !=
                    Model.Interfaces.Messages.MessageBoxResult.Yes)
                {
                    Log.Model.Warn("User declined to overwrite existing file.");
                    return null;
                }

                // The old file is removed only once the user agrees or overwriting is automatic.
                destinationFile.Delete();
            }

            // Creates the target folder if it is missing; nothing happens when it already exists.
            destinationFile.Directory?.Create();

            // Mapping runs outside the try, so mapping errors propagate instead of showing the
            // disk-space dialog.
            var exportTake = TakeExportMapper.ToDto(take, options);
            try
            {
                using var fileStream = new FileStream(destinationFile.FullName, FileMode.Create);
                // leaveOpen is true, so the archive does not close the file stream itself; the
                // using declarations dispose in reverse order, so the archive finishes writing
                // before the file stream closes.
                using var archive = new ZipArchive(fileStream, ZipArchiveMode.Create, true, Encoding.UTF8);
                {
                    // Serialize take as xml
                    using var writer = new BinaryWriter(archive.CreateEntry("data.xml").Open());
                    // Writes the raw XML bytes with no length prefix. The writer is disposed at
                    // the end of this block, closing the entry, which Create mode requires before
                    // the next CreateEntry.
                    writer.Write(SerializeToXml(exportTake));
                }

                // Add all files referenced in the take
                var files = GetFilePathsFromTakeEntityThatExist(take);
                foreach (var f in files)
                {
                    // Entries are named by file name alone, so the source folder structure is
                    // dropped from the archive.
                    var filename = Path.GetFileName(f);
                    using Stream destination = archive.CreateEntry(filename).Open();
                    using FileStream source = File.OpenRead(f);

                    // The using declarations close both streams at the end of each iteration,
                    // freeing the entry before the next one is created.
                    source.CopyTo(destination);
                }
            }
            catch (IOException e)
            {
                // Any IOException while writing ends here with the disk-space message and a null
                // return; the partly written archive is left on disk.
                Log.Model.Error(e, "Not enough space on the disk.");
                MessageDialog.Current.ShowErrorDialog(
                    null,
                    "Export error",
                    "Insufficient free disk space in the selected export location, " +
                    "please free up some space and try again"
                );
                return null;
            }

            return destinationFile;
        }

        private static byte[] SerializeToXml<T>(T obj)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
            var ms = new MemoryStream();
            using var xml = XmlWriter.Create(ms, settings) ??
                            throw new InvalidOperationException("XmlWriter.Create() returned null");
            // The serializer is built from the runtime type of obj rather than from T.
            var s = new XmlSerializer(obj.GetType());
            s.Serialize(xml, obj);
            return ms.ToArray();
        }

        // Get the names of all files referenced from this Take Entity.
        // Take only the files that exist
        private static string[] GetFilePathsFromTakeEntityThatExist(Take take)
        {
            HardwareData hardwareData = take.Data;

            // Null paths from a missing launch monitor and paths to absent files are both dropped
            // by File.Exists, which returns false for null.
            return new[]
                {
                    hardwareData.Video.Select(x => x.VideoFilePath),
                    hardwareData.Video.Select(x => x.ThumbnailFilePath),
                    hardwareData.ForcePlates.Select(x => x.FilePath),
                    hardwareData.PressurePads.Select(x => x.FilePath),
                    hardwareData.MotionCaptures.Select(x => x.DataFilePath),
                    new[] { hardwareData.LaunchMonitor?.BallTrajectoryFilePath },
                    new[] { hardwareData.LaunchMonitor?.ClubTrajectoryFilePath }
                }
                .SelectMany(x => x)
                .Where(File.Exists)
                .ToArray();
        }
    }
}

/*
 * Writes a take's bookmarks to "bookmarks.tsv" in the given directory, one row per bookmark
 * holding its name, time, default flag and type ID as text. Cancellation is checked before the
 * file is opened, before and during row collection, and again by the async write.
 */
using CsvHelper;
using TelnoRen.Model.Export.RawData.DataTypes;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Interfaces.Wrappers;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Utils;

namespace TelnoRen.Model.Export.RawData.FileWriters
{
    public static class BookmarksTsv
    {
        public static async Task Write(FileSystemInfo directory, ITakeWithData take,
            string fileNamePrefix = "", CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();

            var bookmarks = take.Entity.GetBookmarks();
            var path = FileHelper.GetFilePath(directory, fileNamePrefix, "bookmarks.tsv");

            // File.CreateText replaces any existing file; the "await using" pair is disposed in
            // reverse order, so the TSV writer flushes before the underlying stream closes.
            await using var writer = File.CreateText(path);
            await using var csv = TsvWriter.Create(writer);

            ct.ThrowIfCancellationRequested();
            var data = new List<BookmarkTsvData>();
            foreach (var bookmark in bookmarks)
            {
                ct.ThrowIfCancellationRequested();
                data.Add(new BookmarkTsvData(bookmark.Name, bookmark.Time, bookmark.IsDefault, bookmark.TypeID.ToString()));
            }

            await csv.WriteRecordsAsync(data, ct);
        }
    }
}

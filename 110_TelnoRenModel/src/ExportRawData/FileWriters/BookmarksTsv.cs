/*
 * Exports a take's bookmarks as a two-row tab-separated file: the first row holds every bookmark
 * name and the second holds the matching times, so each bookmark occupies one column.
 */
using System.Threading;
using CsvHelper;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities.Wrappers;

namespace TelnoRen.Model.ExportRawData.FileWriters;

public static class BookmarksTsv
{
    public static async Task Write(FileSystemInfo directory, ITakeWithData take, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var bookmarks = take.Entity.GetBookmarks();

        var path = FileHelper.GetFilePath(directory,"bookmarks.tsv");

        await using var stream = File.CreateText(path);
        await using var csv = TsvWriter.Create(stream);

        foreach (var bookmark in bookmarks)
        {
            ct.ThrowIfCancellationRequested();

            csv.WriteField(bookmark.Name);
        }

        // Ends the names row; the times loop enumerates the same bookmarks in the same order, so
        // each time lands under its own name.
        await csv.NextRecordAsync().ConfigureAwait(false);

        foreach (var bookmark in bookmarks)
        {
            ct.ThrowIfCancellationRequested();

            csv.WriteField(bookmark.Time);
        }

        await csv.NextRecordAsync().ConfigureAwait(false);
    }
}

namespace TelnoRen.Installation.Info
{
    /// <summary>
    /// The files the program imports and the dialog filters for them.
    /// </summary>
    public static class ProductGlobals
    {
        /// <summary>
        /// Take archives written by the export.
        /// </summary>
        public static readonly IReadOnlyList<FileType> SupportedImportFileTypesTake =
        [
            new FileType("Recordings", [".take"])
        ];

        /// <summary>
        /// Plain video files, imported as a take holding one video.
        /// </summary>
        public static readonly IReadOnlyList<FileType> SupportedImportFileTypesVideo =
        [
            new FileType("Videos", [".mp4", ".mov", ".avi", ".mkv", ".wmv", ".m4v"])
        ];

        public static IReadOnlyList<FileType> SupportedImportFileTypes { get; } =
            SupportedImportFileTypesTake.Concat(SupportedImportFileTypesVideo).ToArray();

        /// <summary>
        /// The open dialog filter for importing: all supported files first, then each type.
        /// </summary>
        public static string ImportDialogFilter { get; } = GenerateFullFilter(SupportedImportFileTypes, true);

        /// <summary>
        /// True when the extension (with its dot, any case) is one the import reads.
        /// </summary>
        public static bool IsFileTypeSupported(string extension)
        {
            return !string.IsNullOrEmpty(extension)
                && SupportedImportFileTypes.SelectMany(t => t.Extensions).Any(e => e.Equals(extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A file dialog filter with one entry per type, e.g. "Png Image (*.png)|*.png", preceded by
        /// an entry for all of them together when <paramref name="includeAllSupported"/> is set.
        /// </summary>
        public static string GenerateFullFilter(IEnumerable<FileType> fileTypes, bool includeAllSupported)
        {
            var types = fileTypes.ToList();
            var entries = types.Select(t => $"{t.Description} ({Patterns(t.Extensions)})|{Patterns(t.Extensions)}").ToList();
            if (includeAllSupported)
            {
                var all = Patterns(types.SelectMany(t => t.Extensions));
                entries.Insert(0, $"All supported files ({all})|{all}");
            }

            return string.Join("|", entries);
        }

        private static string Patterns(IEnumerable<string> extensions) => string.Join(";", extensions.Select(e => "*" + e));
    }
}

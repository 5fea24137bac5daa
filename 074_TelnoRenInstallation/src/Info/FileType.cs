namespace TelnoRen.Installation.Info
{
    /// <summary>
    /// A kind of file the program opens, by its description and extensions (each with its dot,
    /// e.g. ".jpg"), as shown in a file dialog filter.
    /// </summary>
    public sealed class FileType
    {
        public FileType(string description, params string[] extensions)
        {
            Description = description;
            Extensions = extensions ?? Array.Empty<string>();
        }

        public string Description { get; }

        public IReadOnlyList<string> Extensions { get; }
    }
}

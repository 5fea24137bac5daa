// Stand-in for Google.GData.Client (GData .NET client): media attached to an entry for upload.
using System;
using System.IO;

namespace Google.GData.Client
{
    public abstract class MediaSource
    {
        protected MediaSource(string name, string contentType)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            ContentType = contentType ?? throw new ArgumentNullException(nameof(contentType));
        }

        public string Name { get; }

        public string ContentType { get; }

        public abstract Stream GetDataStream();
    }

    /// <summary>
    /// Media read from a file; the file is opened when the upload reads it.
    /// </summary>
    public class MediaFileSource : MediaSource
    {
        public MediaFileSource(string fileName, string contentType)
            : base(fileName, contentType)
        {
        }

        public override Stream GetDataStream() => File.OpenRead(Name);
    }
}

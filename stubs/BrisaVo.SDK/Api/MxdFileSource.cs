// Stand-in for the BrisaVo SDK (pressure-mat device SDK): a device driver file, given by path or as a stream.
using System.IO;

namespace BrisaVo.SDK.Api
{
    public class MxdFileSource
    {
        public MxdFileSource(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileNameWithoutExtension(path);
        }

        public MxdFileSource(Stream stream, string name)
        {
            Stream = stream;
            Name = name;
        }

        public string Path { get; }

        public Stream Stream { get; }

        public string Name { get; }
    }
}

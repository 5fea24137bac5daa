// Stand-in for DirectShowLib (COM interop for DirectShow): the format-block type GUIDs the code
// compares against (FORMAT_VideoInfo, FORMAT_VideoInfo2 of the Windows SDK).
using System;

namespace DirectShowLib
{
    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
        public static readonly Guid VideoInfo2 = new Guid("f72a76a0-eb0a-11d0-ace4-0000c0cc16ba");
        public static readonly Guid WaveEx = new Guid("05589f81-c356-11ce-bf01-00aa0055595a");
    }
}

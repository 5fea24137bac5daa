/*
 * Contract exposing a read-write DirectShow AMMediaType for a video source.
 */
#region Using Directives

using DirectShowLib;

#endregion

namespace TelnoRen.Video.Interfaces
{
    public interface IVideoMediaType
    {
        AMMediaType VideoSourceAMMediaType { get; set; }
    }

}

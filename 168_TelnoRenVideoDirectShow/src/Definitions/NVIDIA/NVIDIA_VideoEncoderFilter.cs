namespace TelnoRen.Video.DirectShow.Definitions.NVIDIA
{
    public static partial class NVIDIAFilters
    {
        /// <summary>
        /// The NVIDIA video encoder filter. Its COM class id is nowhere in the tree, so this class
        /// carries none: it is no filter, and the cast of it to IBaseFilter fails.
        /// </summary>
        public class NVIDIA_VideoEncoderFilter
        {
        }
    }
}

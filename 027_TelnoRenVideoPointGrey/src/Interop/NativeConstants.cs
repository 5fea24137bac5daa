/*
 * Holds two integer constants for the native interop layer.
 */
namespace TelnoRen.Video.PointGrey.Interop
{
    public class NativeConstants
    {
        public const int FULL_32BIT_VALUE = 0x7FFFFFFF;
        public const int MAX_STRING_LENGTH = 512;
    }
}

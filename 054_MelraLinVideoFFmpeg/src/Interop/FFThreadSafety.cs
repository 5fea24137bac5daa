/*
 * Holds one static object for lock statements; code locking on it runs serialized.
 */
namespace MelraLin.Video.FFmpeg.Interop;

public static class FFThreadSafety
{
   public static readonly object Lock = new object();
}

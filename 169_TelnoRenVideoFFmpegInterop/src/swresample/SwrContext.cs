namespace TelnoRen.Video.FFmpeg.Interop.swresample
{
	public static partial class libswresample
	{
		/// <summary>
		/// Resampling context of libswresample. Its fields are private to the native library, so it
		/// is only ever handled through a pointer that swr_alloc / swr_alloc_set_opts return.
		/// </summary>
		public struct SwrContext
		{
		}
	}
}

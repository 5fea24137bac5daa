namespace TelnoRen.Video.FFmpeg.Interop.avfilter
{
	public static unsafe partial class libavfilter
	{
		/// <summary>
		/// Pool of buffers of a filter link; private to the native library and only handled through
		/// a pointer.
		/// </summary>
		public struct AVFilterPool
		{
		}

		/// <summary>
		/// Queued command of a filter context; private to the native library and only handled
		/// through a pointer.
		/// </summary>
		public struct AVFilterCommand
		{
		}
	}
}

using System;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Common
{
	/// <summary>
	/// Reads frames from one camera into a frame collector. Call order: Open, Start, Stop, Close;
	/// Start opens the camera if it is not open yet, and Close stops it first. Failures are
	/// reported through the streamer's IVideoErrorOwner rather than thrown.
	/// </summary>
	public interface IVideoSourceStreamer : IDisposable
	{
		/// <summary>
		/// Highest frame rate the camera can give with its current settings.
		/// </summary>
		double MaxFrameRate { get; }

		/// <summary>
		/// Frame rate the camera runs at now; 0 while not started.
		/// </summary>
		double CurrentFrameRate { get; }

		bool IsStarted { get; }

		bool IsOpen { get; }

		/// <summary>
		/// Offset to add to the sample times to bring them onto the time base MediaSamplesTimeType names.
		/// </summary>
		TimeSpan MediaSamplesTimeOffset { get; }

		/// <summary>
		/// Clock the sample times (MediaTimeStart) are taken from.
		/// </summary>
		TimeBaseEnum MediaSamplesTimeType { get; }

		void Open();

		void Start();

		void Stop();

		void Close();

		/// <summary>
		/// Closes the camera and releases the driver resources.
		/// </summary>
		void Dispose();

		/// <summary>
		/// The camera went away while streaming.
		/// </summary>
		event Action<VideoSource> DeviceLost;

		/// <summary>
		/// A camera lost while streaming is back and streams again.
		/// </summary>
		event Action<VideoSource> DeviceFoundAgain;
	}
}

/*
 * Carries the captured launch-monitor data unchanged from serialization to SaveDataAsync, which
 * reads it through Data. Dispose only sets a flag, so repeated calls do nothing and the wrapped
 * data is not released here.
 */
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor.Extensions;
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.Model.Capture
{
	internal sealed class TakeSerializedDataLaunchMonitor : ITakeSerializedData
	{
	

		public TakeCaptureDataLaunchMonitor Data { get; }

		public TakeSerializedDataLaunchMonitor(TakeCaptureDataLaunchMonitor data)
		{
			this.Data = data;
		}
		
		bool _isDisposed;

		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			try
			{
				// Do not dispose anything here!
				// This is cleaned up by TakeProgress class.
			}
			finally
			{
				_isDisposed = true;
			}
		}
	}
}

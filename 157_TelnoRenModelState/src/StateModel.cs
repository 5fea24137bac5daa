/*
 * Builds the application's playback, capture, workspace, task and interaction models from the
 * given persistence, playback and license services, and exposes them as read-only properties. The
 * workspace model is built from the capture and playback instances, so the same instances are
 * shared.
 */
using System;
using TelnoRen.Model.Common;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Video;
using TelnoRen.Video.Interfaces;
using TelnoRen.Services;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Licensing;
using TelnoRen.Services.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Present.MyDialogs;
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Model.State
{
	public class StateModel : IDisposable
	{
		public StateModel(PersistenceModel persistenceModel, VideoPlaybackService videoPlaybackService, LicenseService licenseService)
		{
			Playback = new PlaybackModel(videoPlaybackService);
			Capture = new CaptureModel();
			// Capture and Playback must already be assigned here, because WorkModel receives them,
			// so this line has to stay after them.
			Workspace = new WorkModel(Capture, Playback, persistenceModel, licenseService);
			Tasks = new TaskModel();
			Interaction = new InteractionStateModel();
		}

		public PlaybackModel Playback { get; private set; }
		public WorkModel Workspace { get; private set; }
		public InteractionStateModel Interaction { get; private set; }
		
		public CaptureModel Capture {get;private set;}
		public TaskModel Tasks { get; private set; }


	    /// <summary>
	    /// Only Playback is passed to DisposeUtils and then set to null, so reading Playback after
	    /// Dispose returns null.
	    /// </summary>
	    public void Dispose()
	    {
	        DisposeUtils.Dispose(Playback);
	        Playback = null;
	    }
	}
}

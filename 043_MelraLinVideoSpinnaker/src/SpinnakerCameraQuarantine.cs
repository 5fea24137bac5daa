using MotionCatalyst.Logging;
using SpinnakerNET;

namespace MelraLin.Video.Spinnaker;

/// <summary>
/// Keeps track of cameras that <see cref="SpinnakerCamera"/> had to take out of service in this
/// session.
///
/// A camera that came out of service had an acquisition that did not reach the end of its stop
/// deadline, and its acquisition worker may still be blocked inside
/// <c>IManagedCamera.GetNextImage</c>, still holding the tracker's retained image. Closing the
/// camera then (for instance through
/// <see cref="Video.Core.Infrastructure.VideoDeviceServiceCachedManager.ReleaseIOResourcesAsync"/>) may make
/// the SDK free memory that the worker still reads, so this class remembers the camera and
/// refuses to deinitialize it around the worker, no matter when the caller asks.
///
/// Keyed by the device id because every device enumeration creates new wrapper instances, so the
/// <see cref="IManagedCamera"/> reference cannot identify the camera across sessions.
/// </summary>
internal static class SpinnakerCameraQuarantine
{
	/// <summary>
	/// Lock guards both collections and is held only for reads and writes, never across an SDK
	/// call. RecoveryLock is always taken before Lock, never inside it, which keeps the two from
	/// deadlocking.
	/// </summary>
	private static readonly System.Threading.Lock Lock = new();
	private static readonly System.Threading.Lock RecoveryLock = new();

	private static readonly System.Collections.Generic.Dictionary<string, QuarantinedCamera> QuarantinedCameras = new System.Collections.Generic.Dictionary<string, QuarantinedCamera>(System.StringComparer.Ordinal);

	/// <summary>
	/// Cameras whose acquisition worker is still inside the SDK. They are kept alive so that a
	/// session that is discarded without calling <see cref="Video.Core.Infrastructure.CameraSession.StopAsync"/>,
	/// for instance because its owner restarted the session, cannot run the <see cref="IManagedCamera"/>
	/// finalizer underneath the still-running worker when the GC collects it. The reference is
	/// dropped only when the camera returns to service.
	/// </summary>
	private static readonly System.Collections.Generic.List<IManagedCamera> RetainedCameras = new System.Collections.Generic.List<IManagedCamera>();

	/// <param name="retainedPool">
	/// The zero-copy pool the camera went out of service with, when its late worker could keep
	/// receiving SDK buffers that memory pressure made the SDK fall back to SDK-owned buffers.
	/// Released to the SDK once that worker has left, without the camera having to be touched.
	/// </param>
	internal static void Quarantine(string cameraId, string reason, IManagedCamera camera = null, CameraAcquisitionThread lateWorker = null, bool buffersRegisteredWithSdk = false, bool cameraUnplugged = false, SpinnakerZeroCopyBufferPool retainedPool = null)
	{
		// A session built with AcceptFrames = false is still a SpinnakerCamera, but it owns
		// nothing: reporting it here would accuse the user of a crash they cannot have caused.
		if (string.IsNullOrEmpty(cameraId))
		{
			return;
		}

		bool added;
		lock (Lock)
		{
			// First quarantine wins: a repeat for the same id keeps the earlier record, worker and
			// pool, and logs nothing. A pool is stored only alongside a late worker, because only
			// that worker's exit can release it.
			added = QuarantinedCameras.TryAdd(cameraId, new QuarantinedCamera(reason, camera, lateWorker, buffersRegisteredWithSdk, lateWorker != null ? retainedPool : null));

			// One entry per camera, so the single Remove on return to service drops it completely.
			if (camera != null && !RetainedCameras.Contains(camera))
			{
				RetainedCameras.Add(camera);
			}
		}

		if (!added)
		{
			return;
		}

		// An unplugged camera with no late worker gets a warning instead of an error, but it stays
		// quarantined all the same.
		if (cameraUnplugged && lateWorker == null)
		{
			Log.Video.Warn($"Camera {cameraId} was unplugged during capture. Restart the application to use it " +
				$"again. It stays out of service because {reason}.");
			return;
		}

		Log.Video.Error($"Camera {cameraId} is out of service: {reason}. Deinitializing the camera or " +
			"starting another capture on it could crash the application. " +
			(lateWorker != null
				? "It comes back at the first attempt to use it after its acquisition worker has left the SDK."
				: "Restart to use this camera."));
	}

	internal static bool RetainsCamera(IManagedCamera camera)
	{
		lock (Lock)
		{
			return RetainedCameras.Contains(camera);
		}
	}

	internal static bool IsQuarantined(string cameraId)
	{
		return QuarantineReason(cameraId) != null;
	}

	internal static string QuarantineReason(string cameraId)
	{
		if (string.IsNullOrEmpty(cameraId))
		{
			return null;
		}

		lock (Lock)
		{
			return QuarantinedCameras.GetValueOrDefault(cameraId)?.Reason;
		}
	}

	/// <summary>
	/// Text for a message that has to tell why a camera is gone, or null when nothing took the
	/// camera out of service. Caller and context vary, so the wording only names the fact the
	/// message is about.
	/// </summary>
	internal static string OutOfServiceNote(string cameraId)
	{
		string reason = QuarantineReason(cameraId);
		return reason == null ? null : "the camera is out of service: " + reason;
	}

	/// <summary>
	/// Takes <paramref name="cameraId"/> back into service when the acquisition thread that left
	/// the SDK in a degraded stop has in fact left.
	///
	/// A camera that goes out of service has its <b>acquisition worker</b> still inside the SDK
	/// when its stop deadline passes: <c>IManagedCamera.GetNextImage</c> can block for its own
	/// timeout, so the deadline can come while the worker is between receives. Only an acquisition
	/// that left a dead camera return without reaching the end, and that case is final, so every
	/// stalled seizure carries a live worker.
	///
	/// The close is not refused because a handle is still outstanding: the SDK never guarantees
	/// that every handle it issues comes back. A device that is already closed is left alone.
	/// </summary>
	/// <param name="cameraClosed">
	/// The caller has deinitialized the camera, so the SDK is told nothing. Without it the caller
	/// would close the camera itself without being able to see the close is the first since the
	/// seizure, and its own memory teardown then released the zero-copy buffers of the worker that
	/// has just left, while the SDK still held those buffers until its close failed because the
	/// device was streaming.
	/// </param>
	internal static bool TryReturnToService(string cameraId, bool cameraClosed)
	{
		if (string.IsNullOrEmpty(cameraId))
		{
			return false;
		}

		CameraAcquisitionThread lateWorker;
		lock (Lock)
		{
			lateWorker = QuarantinedCameras.GetValueOrDefault(cameraId)?.LateWorker;
		}

		// The only purpose here is to complete the handshake the worker offers to the next
		// confirmation that is cut short by a deadline. There is no `Active` guard: the
		// capture has already asked its worker to stop, and exits it observes do not make
		// the handshake meaningless. `CameraAcquisitionThread` itself rules out a worker
		// that is not stopping, so quarantine bookkeeping never has to learn.
		lateWorker?.TryConfirmLateWorkerExited();

		// Recovery is the only path that closes a camera the close would otherwise refuse,
		// and it does so from a thread other than the one quarantining. The recovery lock
		// serializes it with the memory teardown of the worker that is about to leave: taking
		// the buffers back while that worker still resumes the SDK would hand it the pointers
		// of buffers the SDK no longer shares, which is the failure this lock was taken for.
		lock (RecoveryLock)
		{
			// Read again under RecoveryLock because the record may have changed since the first
			// read. A pool release may have cleared it, or another recovery may have removed it.
			QuarantinedCamera quarantined;
			lock (Lock)
			{
				quarantined = QuarantinedCameras.GetValueOrDefault(cameraId);
			}

			var worker = quarantined?.LateWorker;
			if (worker == null)
			{
				// Never seized, so nothing holds the camera through this path.
				return false;
			}

			if (!worker.TryConfirmWorkerExited())
			{
				return false;
			}

			// A stop whose exit could not be confirmed may still be running the SDK's acquisition
			// teardown, and the BufferOwnership handover below is itself an SDK call: the sole
			// acquisition sequence the handover was built against keeps those buffers with the
			// SDK, and closing around them would recover a camera whose confirmation had actually
			// failed. The recovery lock above only serializes this path with the memory teardown
			// of a worker that has confirmed its exit; this check is what stops a confirmation
			// that launders an unconfirmed stop.
			if (SpinnakerAcquisitionScope.MustQuarantineCamera(true, worker.SdkTeardownConfirmed, quarantined.BuffersRegisteredWithSdk))
			{
				return false;
			}

			if (quarantined.RetainedPool != null && quarantined.Camera is { } poolCamera && !IsValidOrUnknown(poolCamera))
			{
				// The SDK no longer recognises the camera's handles, so the ownership handover the
				// pool's release needs could not run, and leaving the buffers retained would pin
				// memory for as long as the open failure persists. This is not a case of trusting
				// the buffers to the SDK's own acquisition teardown, which the SDK never confirms
				// for a camera it has closed.
				TryReleaseRetainedPool(cameraId);
				// Picks up the record without its pool. If the record has gone, the earlier copy
				// is kept so the handover below still has its camera.
				lock (Lock)
				{
					quarantined = QuarantinedCameras.GetValueOrDefault(cameraId) ?? quarantined;
				}
			}

			var camera = quarantined.Camera;
			if (camera != null)
			{
				try
				{
					// Ownership goes back to the SDK before any DeInit. If either call throws, the
					// record and the retained camera stay, so a later call can try again.
					camera.SetBufferOwnership(BufferOwnership.SPINNAKER_BUFFER_OWNERSHIP_SYSTEM);
					if (cameraClosed && camera.IsInitialized())
					{
						camera.DeInit();
					}
				}
				catch (System.Exception ex)
				{
					// The SDK refused, and that is the answer the close buys: a handle that is
					// still registered with it keeps blocking this camera. Staying out of
					// service is the only way to keep the promise that nothing is closed around
					// a worker still inside the SDK.
					Log.Video.Warn(ex, $"Camera {cameraId} stays out of service because the SDK refused the close " +
						"that was skipped when it went out of service");
					return false;
				}
			}

			// Removed only after the SDK calls succeeded. A false return therefore always leaves
			// the camera quarantined and retained.
			lock (Lock)
			{
				QuarantinedCameras.Remove(cameraId);
				if (quarantined.Camera != null)
				{
					RetainedCameras.Remove(quarantined.Camera);
				}
			}

			// Runs after removal and only when a camera was recorded. A pool that is null, or that
			// was cleared earlier, counts as nothing released.
			var releasedBuffers = quarantined.Camera != null
				&& !SpinnakerAcquisitionScope.MustRetainBuffers(true, worker.SdkTeardownConfirmed)
				&& quarantined.RetainedPool?.ReleaseAfterLateWorkerLeft() == true;

			Log.Video.Info($"Camera {cameraId} is back in service: its acquisition worker left the SDK after the stop deadline." +
				(releasedBuffers ? " The buffers that capture kept are freed." : ""));

			return true;
		}
	}

	/// <summary>
	/// Releases the zero-copy buffers retained for the pending retry on the quarantine of a camera
	/// whose late worker has left, without waiting for that camera's next successful start.
	///
	/// A retry that cannot recover its camera never reaches <see cref="TryReturnToService"/>: it
	/// throws before touching the camera, so a quarantine whose acquisition cannot work would pin
	/// the buffers for the rest of the session even though the worker that kept them is gone.
	/// </summary>
	internal static void ReleaseBuffersOfLateWorkersThatLeft()
	{
		string[] cameraIds;
		lock (Lock)
		{
			var withPools = new System.Collections.Generic.List<string>();
			foreach (var (cameraId, quarantined) in QuarantinedCameras)
			{
				if (quarantined.RetainedPool != null)
				{
					withPools.Add(cameraId);
				}
			}

			// Ids are copied under Lock and RecoveryLock is skipped when no pool is kept. Each id
			// is looked up again inside, because its record may have changed by then.
			cameraIds = withPools.Count > 0 ? withPools.ToArray() : null;
		}

		if (cameraIds is null)
		{
			return;
		}

		// Serialized with TryReturnToService: the pool knows whether the late worker touched its
		// buffers only for as long as the worker has not taken the camera back into a session, and
		// a release that loses that race would hand the SDK pointers it owns.
		lock (RecoveryLock)
		{
			foreach (var cameraId in cameraIds)
			{
				TryReleaseRetainedPool(cameraId);
			}
		}
	}

	private static void TryReleaseRetainedPool(string cameraId)
	{
		QuarantinedCamera quarantined;
		lock (Lock)
		{
			quarantined = QuarantinedCameras.GetValueOrDefault(cameraId);
		}

		// Both callers hold RecoveryLock, so the record read here cannot be removed before it is
		// written back below.
		if (quarantined?.RetainedPool == null || quarantined.LateWorker == null || quarantined.Camera == null)
		{
			return;
		}

		if (!quarantined.LateWorker.TryConfirmWorkerExited())
		{
			return;
		}

		// A stop whose exit could not be confirmed may still be running the SDK's acquisition
		// teardown, and the ownership handover below is itself an SDK call: the sole acquisition
		// sequence the handover was built against keeps those buffers with the SDK, and closing
		// around them would release these pools against a worker that is still in the SDK.
		if (SpinnakerAcquisitionScope.MustRetainBuffers(true, quarantined.LateWorker.SdkTeardownConfirmed))
		{
			return;
		}

		// The SDK must take the buffers back from its own wrappers before the pool lets go of them.
		// A camera it no longer recognises cannot take them back, so they are released without it.
		bool isValid;
		try
		{
			// If validity cannot be read, the buffers are kept. This is the opposite of
			// IsValidOrUnknown, because here an invalid answer means releasing without the
			// handover.
			isValid = quarantined.Camera.IsValid();
		}
		catch (System.Exception ex)
		{
			Log.Video.Debug(ex, $"Could not read whether camera {cameraId} is still valid; keeping its zero-copy buffers");
			return;
		}

		if (isValid)
		{
			try
			{
				quarantined.Camera.SetBufferOwnership(BufferOwnership.SPINNAKER_BUFFER_OWNERSHIP_SYSTEM);
			}
			catch (System.Exception ex)
			{
				Log.Video.Warn(ex, $"Keeping the zero-copy buffers of camera {cameraId} because the SDK refused to take its own buffers back");
				return;
			}
		}
		else
		{
			// Without a valid camera there is no handover; keeping the buffers would pin their
			// memory until the application exits.
			Log.Video.Warn($"Releasing the zero-copy buffers kept for camera {cameraId} without the ownership handover because the camera is no longer valid");
		}

		lock (Lock)
		{
			// The pool is cleared from the record before its release, so this path releases it at
			// most once.
			QuarantinedCameras[cameraId] = quarantined with { RetainedPool = null };
		}

		if (!quarantined.RetainedPool.ReleaseAfterLateWorkerLeft())
		{
			Log.Video.Warn($"The zero-copy pool kept for camera {cameraId} freed nothing after its late worker left: it was not kept for that " +
				"worker, or it was kept for a buffer setup whose stop was never confirmed, which stays retained until the application exits");
		}
	}

	/// <summary>
	/// A throwing IsValid counts as valid, so an SDK failure never leads to releasing the pool
	/// without the handover.
	/// </summary>
	private static bool IsValidOrUnknown(IManagedCamera camera)
	{
		try
		{
			return camera.IsValid();
		}
		catch (System.Exception)
		{
			// An SDK that cannot report validity is not the same as one that confirmed death, and
			// this is not the caller that keeps the promise the handover asks for.
			return true;
		}
	}

	internal static void ThrowIfQuarantined(string cameraId)
	{
		// An empty id is never refused, matching Quarantine, which never records one.
		if (string.IsNullOrEmpty(cameraId))
		{
			return;
		}

		QuarantinedCamera reason;
		lock (Lock)
		{
			reason = QuarantinedCameras.GetValueOrDefault(cameraId);
		}

		if (reason == null)
		{
			return;
		}

		throw new VideoExceptionSpinnaker(
			MelraLin.Video.Core.VideoErrorEnum.UnknownError,
			$"Camera {cameraId} was taken out of service earlier in this session: {reason.Reason}. " +
			WhatBringsItBack(reason));
	}

	/// <summary>
	/// What has to happen before this one camera can be used again, told for the error that
	/// refuses it.
	/// </summary>
	private static string WhatBringsItBack(QuarantinedCamera quarantined)
	{
		// Checks run in the order TryReturnToService applies them, so the message names the first
		// check that would still fail.
		var lateWorker = quarantined.LateWorker;
		if (lateWorker == null)
		{
			return "Restart the application to use this camera again.";
		}

		if (!lateWorker.TryConfirmWorkerExited())
		{
			return "Its acquisition worker is still inside the SDK. A later attempt can bring the camera back without a restart once the worker has left and the SDK accepts the close.";
		}

		if (SpinnakerAcquisitionScope.MustQuarantineCamera(true, lateWorker.SdkTeardownConfirmed, quarantined.BuffersRegisteredWithSdk))
		{
			return "Restart the application to use this camera again.";
		}

		return "Its acquisition worker has left, but the SDK refused the close that brings the camera back. A later attempt can try it again without a restart.";
	}

	/// <param name="LateWorker">
	/// The acquisition thread left inside the SDK when the camera went out of service.
	///
	/// The record is kept past the deadline so that a capture that came out of service before the
	/// worker reached the SDK can confirm that the worker did exit and bring the camera back at its
	/// next seizure.
	/// </param>
	private sealed record QuarantinedCamera(
		string Reason,
		IManagedCamera Camera,
		CameraAcquisitionThread LateWorker,
		bool BuffersRegisteredWithSdk,
		SpinnakerZeroCopyBufferPool RetainedPool);
}

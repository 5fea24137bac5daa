/*
 * Keeps an observable list of identifiers for reachable and unreachable PvAPI GigE cameras and
 * builds video sources from them. The constructor initializes the API and registers one delegate
 * for link add and link remove events, tagged with a per-instance context. It then fills the list
 * on a background task, and later link events add or remove single identifiers. An identifier is
 * the camera's UniqueId as an invariant string, so list entries, callbacks and GetInfo lookups all
 * match on that value. Dispose unregisters the callbacks, and GetInfo enumerates the cameras again
 * on every call.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Video.PvApi.Interop;
using Log = MotionCatalyst.Logging.Log;

namespace MelraLin.Video.PvApi;

/// <summary>
/// Manages connectivity to Prosilica GigE Vision cameras via PvAPI.
/// </summary>
public sealed class HardwareSystemConnectivityServiceVideoProsilica : IHardwareSystemConnectivityServiceVideo, IDisposable
{
	private const int GigeEnumTries = 3;
	/// <summary>
	/// Size of each buffer passed to the PvAPI list calls, which caps each call at this many
	/// cameras.
	/// </summary>
	private const int MaxCameras = 20;

	/// <summary>
	/// Shared by all instances, so each service gets a distinct number that becomes its callback
	/// context.
	/// </summary>
	private static readonly ThreadSafeCounter ThreadSafeCounter = new(0L);

	private readonly nint _context;
	private readonly HardwareSystemInitializerVideoProsilica _initializer;
	private readonly long _instanceNumber = ThreadSafeCounter.Increase();
	private readonly SourceList<VideoSourceIdentifier> _devices = new();

	private bool _disposed;
	private tLinkCallback? _linkCallback;

	public HardwareSystemConnectivityServiceVideoProsilica(HardwareSystemInitializerVideoProsilica initializer)
	{
		_initializer = initializer;

		try
		{
			if (!_initializer.Initialize())
			{
				Log.Video.Info("Initializer failed, can not proceed");
				return;
			}

			// The delegate is kept in a field so it stays reachable while native code may call it,
			// and the same instance is used to unregister it.
			_linkCallback = LinkCallback;
			// LinkCallback compares incoming contexts with this pointer to drop events meant for
			// other instances.
			_context = new nint(_instanceNumber);

			if (Pv.LinkCallbackRegister(_linkCallback, tLinkEvent.eLinkAdd, _context) != tErr.eErrSuccess)
				throw new NotSupportedException("Failed to register eLinkAdd CB");

			if (Pv.LinkCallbackRegister(_linkCallback, tLinkEvent.eLinkRemove, _context) != tErr.eErrSuccess)
				throw new NotSupportedException("Failed to register eLinkRemove CB");

			// Populate the list from the current cameras in a thread
			Task.Run(InitializeCameraList).ForgetAsync();
		}
		catch (Exception e)
		{
			Log.Video.Error(e, "");
		}
	}

	private void InitializeCameraList()
	{
		try
		{
			// EditDiff sets the list to the enumerated identifiers and passes only the differences
			// on to subscribers.
			_devices.EditDiff(FindCameras().Select(ToIdentifier));
		}
		catch (Exception e)
		{
			Log.Video.Error(e);
		}
	}

	~HardwareSystemConnectivityServiceVideoProsilica()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing)
	{
		if (_disposed)
		{
			return;
		}

		if (disposing)
		{
			_devices.Dispose();
		}

		// Unregistration runs on both the Dispose and finalizer paths, while the managed list is
		// disposed only by an explicit Dispose.
		if (_linkCallback is not null)
		{
			if (Pv.LinkCallbackUnregister(_linkCallback, tLinkEvent.eLinkAdd) != tErr.eErrSuccess)
				Log.Video.Error("Failed to unregister eLinkAdd CB");

			if (Pv.LinkCallbackUnregister(_linkCallback, tLinkEvent.eLinkRemove) != tErr.eErrSuccess)
				Log.Video.Error("Failed to unregister eLinkRemove CB");
		}

		_linkCallback = null;
		_disposed = true;
	}

	public IObservableList<VideoSourceIdentifier> Devices => _devices;

	public VideoSourceTypeEnum[] Types => [VideoSourceTypeEnum.ProsilicaGigE];

	public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier)
	{
		return null;
	}

	public Task UpdateVideoSourceAsync(VideoSource vs, bool deepUpdate)
	{
		if (vs is not VideoSourceProsilicaGigE vp)
			throw new ArgumentException("Videosource is not of type VideoSourceProsilicaGigE");

		// A source with DeepUpdateVersion below 1 gets one forced deep update and is stamped 1, so
		// later calls run a deep update only when asked.
		if (vp.SettingsProsilicaGigE.DeepUpdateVersion < 1)
		{
			deepUpdate                                  = true;
			vp.SettingsProsilicaGigE.DeepUpdateVersion  = 1;
		}

		if (deepUpdate)
		{
			string? modelName      = null;
			// The model name stays null when the camera is not found, and the defaults are then
			// applied without it.
			var info               = GetInfo((VideoSourceIdentifier)vp);
			if (info.HasValue)
				modelName = info.Value.ModelName;

			VideoSourceDefaults.ApplyDefaultFiltersForRawBayerCamera(vp, modelName);
		}

		vp.UpdateProcessingTransforms();

		return Task.CompletedTask;
	}

	public VideoSource? CreateVideoSource(VideoSourceIdentifier identifier)
	{
		if (identifier.Type != VideoSourceTypeEnum.ProsilicaGigE)
			return null;

		var info = GetInfo(identifier);
		if (info is null)
			return null;

		return CreateVideoSource(info.Value, identifier);
	}

	private tPvCameraInfoEx? GetInfo(VideoSourceIdentifier identifier)
	{
		// Runs a full enumeration and maps it by identifier, so every CreateVideoSource call and
		// every deep update pays this cost.
		if (!FindCameras().ToDictionary(ToIdentifier).TryGetValue(identifier, out var info))
			return null;
		return info;
	}

	private static VideoSourceProsilicaGigE CreateVideoSource(tPvCameraInfoEx a, VideoSourceIdentifier identifier)
	{
		return new VideoSourceProsilicaGigE(identifier, "AVT " + a.CameraName);
	}

	private static VideoSourceIdentifier ToIdentifier(tPvCameraInfoEx a)
	{
		return new VideoSourceIdentifier(a.UniqueId.ToString(CultureInfo.InvariantCulture), VideoSourceTypeEnum.ProsilicaGigE);
	}

	private IEnumerable<tPvCameraInfoEx> FindCameras()
	{
		List<tPvCameraInfoEx> cameras = [];

		// If the initializer reports failure, an empty list is returned.
		if (!_initializer.Initialize())
		{
			return cameras;
		}

		try
		{
			// Get the currently connected cameras
			var cams = new tPvCameraInfoEx[MaxCameras];

			uint numCams = 0;
			int tries = 0;
			// Because the test is tries++ < 3, there are at most three calls. For example, counts
			// of zero, zero and then two stop after the third call with numCams 2.
			while (numCams == 0 && tries++ < GigeEnumTries)
			{
				Pv.CameraListEx(cams, (uint) cams.Length, out numCams, (uint) Marshal.SizeOf<tPvCameraInfoEx>());
			}

			// Get the unreachable connected cameras
			var cams2 = new tPvCameraInfoEx[MaxCameras];

			uint numCams2 = 0;
			tries = 0;
			while (numCams2 == 0 && tries++ < GigeEnumTries)
			{
				Pv.CameraListUnreachableEx(cams2, (uint) cams2.Length, out numCams2, (uint) Marshal.SizeOf<tPvCameraInfoEx>());
			}

			// Slots the API did not fill keep the default UniqueId of 0 and are dropped here.
			var found1 = cams.Where(a => a.UniqueId != 0);
			var found2 = cams2.Where(a => a.UniqueId != 0);
			cameras.AddRange(found1);
			cameras.AddRange(found2);
		}
		catch (Exception e)
		{
			Log.Video.Error(e, "ProsilicaGigE cameras enumeration failed");
		}

		// A camera found in both lists is kept once, the first seen by SerialNumber, so its
		// reachable entry wins over the unreachable one.
		return Enumerable.DistinctBy(cameras, v => v.SerialNumber);
	}

	private void LinkCallback(nint context, tPvInterface linkInterface, tLinkEvent linkEvent, uint uniqueId)
	{
		if (context != _context)
		{
			// Silently ignore bogus callbacks
			return;
		}

		// Only UniqueId is set, because ToIdentifier reads no other field.
		var cameraInfo = new tPvCameraInfoEx
		{
			UniqueId = uniqueId
		};

		switch (linkEvent)
		{
			case tLinkEvent.eLinkAdd:
				Log.Video.Debug($"Camera {uniqueId} connected");

				try
				{
					var identifier = ToIdentifier(cameraInfo);

					_devices.Edit(l =>
					{
						// AddIfNotExists keeps a repeated add event from creating a duplicate
						// entry.
						l.AddIfNotExists(identifier);
					});
				}
				catch (Exception e)
				{
					Log.Video.Error(e, "Failed");
				}

				break;

			case tLinkEvent.eLinkRemove:
				Log.Video.Debug($"Camera {uniqueId} disconnected");

				try
				{
					var id = ToIdentifier(cameraInfo);

					_devices.Edit(l =>
					{
						l.RemoveIfExists(id);
					});
				}
				catch (Exception e)
				{
					Log.Video.Error(e, "Failed");
				}

				break;
		}
	}
}

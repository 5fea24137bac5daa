/*
 * Routes video-source operations to the camera integrations registered for a source's type. Each
 * operation finds the integrations whose Types contain the requested type and drops
 * UnavailableHardwareSystemVideo placeholders. It then asks the remaining integrations in
 * registration order, stopping at the first non-null result. Errors and Warnings are read-only
 * views over source lists that the instance owns and releases on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Common;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;

namespace MelraLin.Collect.Video;

public sealed class VideoDeviceConnectivityModel : DeviceConnectivityStreamerBaseModel<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress, IVideoSourceStreamer>, IVideoDeviceConnectivityModel
{
	private readonly DisposableGroup _subs = new();
	private bool _isDisposed;

	/// <param name="hardwareSystems">Every installed camera integration (the container passes all registered ones).</param>
	public VideoDeviceConnectivityModel(IHardwareSystemVideo[] hardwareSystems)
		: base(hardwareSystems)
	{
		var errors = new SourceList<VideoError>();
		var warnings = new SourceList<VideoError>();
		// Adding the lists to _subs ties their lifetime to this model, so Dispose releases them.
		_subs.Add(errors);
		_subs.Add(warnings);
		Errors = errors.AsObservableList();
		Warnings = warnings.AsObservableList();
	}

	/// <summary>
	/// Collection of errors that occur when scanning for new devices
	/// </summary>
	public IObservableList<VideoError> Errors { get; }

	/// <summary>
	/// Collection of warnings that occur when scanning for new devices
	/// </summary>
	public IObservableList<VideoError> Warnings { get; }

	/// <summary>
	/// Returns true if any registered integration lists the type, unavailable placeholders
	/// included, since nothing is filtered here.
	/// </summary>
	public bool CheckIsAvailable(VideoSourceTypeEnum vs)
	{
		return HardwareSystems.Items.SelectMany(v => v.Types)
			.Contains(vs);
	}

	/// <summary>
	/// Throws NotSupportedException when no integration claims the type. Returns null when every
	/// matching integration is a placeholder, or when none of them creates a source; only the
	/// second case logs a warning.
	/// </summary>
	public VideoSource? CreateVideoSource(VideoSourceIdentifier id)
	{
		var patterns = GetMatchingHardwareSystems(id.Type);

		if (patterns.Count == 0)
		{
			throw new NotSupportedException().AddData(id, nameof(id));
		}

		var availableSystems = patterns.Where(v => v is not UnavailableHardwareSystemVideo).ToList();

		if (availableSystems.Count == 0)
		{
			return null;
		}

		foreach (var availableSystem in availableSystems)
		{
			// The cast expects each available integration's connectivity service to implement the
			// video interface; any other service type throws InvalidCastException.
			var systemResult = ((IHardwareSystemConnectivityServiceVideo)availableSystem.ConnectivityService).CreateVideoSource(id);

			if (systemResult != null)
			{
				return systemResult;
			}
		}

		Log.Collect.Warn($"No camera integration could create a video source for {id}");
		return null;
	}

	/// <summary>
	/// Unlike CreateVideoSource, both an unclaimed type and a type whose integrations all decline
	/// throw ArgumentOutOfRangeException. Null means only that every matching integration is an
	/// unavailable placeholder.
	/// </summary>
	public override IVideoSourceStreamer? TryCreateStreamer(VideoSourceIdentifier id)
	{
		var patterns = GetMatchingHardwareSystems(id.Type);

		if (patterns.Count == 0)
		{
			throw new ArgumentOutOfRangeException(nameof(id), "Can't find matching hardware system for id").AddData(id, nameof(id));
		}

		var availableSystems = patterns.Where(v => v is not UnavailableHardwareSystemVideo).ToList();

		if (availableSystems.Count == 0)
		{
			return null;
		}

		foreach (var availableSystem in availableSystems)
		{
			var result = availableSystem.StreamerFactory.TryCreateStreamer(id);

			if (result != null)
			{
				return result;
			}
		}

		throw new ArgumentOutOfRangeException(nameof(id), "Can't find matching hardware system for id").AddData(id, nameof(id));
	}

	/// <summary>
	/// Repeated calls do nothing. base.Dispose sits in finally, so it still runs and the flag is
	/// still set even if disposing the lists throws.
	/// </summary>
	public override void Dispose()
	{
		if (_isDisposed)
		{
			return;
		}

		try
		{
			_subs.Dispose();
		}
		finally
		{
			base.Dispose();
			_isDisposed = true;
		}
	}

	/// <summary>
	/// Each available matching integration receives the update in turn, and each call is awaited
	/// before the next. With no match, nothing happens and no exception is thrown.
	/// </summary>
	public async Task UpdateVideoSourceAsync(VideoSource videoSource)
	{
		var patterns = GetMatchingHardwareSystems(videoSource.Type).Where(v => v is not UnavailableHardwareSystemVideo).ToList();

		foreach (var pattern in patterns)
		{
			await ((IHardwareSystemConnectivityServiceVideo)pattern.ConnectivityService).UpdateVideoSourceAsync(videoSource, false);
		}
	}

	private List<IHardwareSystemVideo> GetMatchingHardwareSystems(VideoSourceTypeEnum type)
	{
		// OfType drops any matched system that is not an IHardwareSystemVideo.
		return HardwareSystems.Items.Where(v =>
			                          v.Types.Contains(type)
		                          ).OfType<IHardwareSystemVideo>()
			.ToList();
	}
}

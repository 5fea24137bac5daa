/*
 * Opens a Spinnaker camera for the lifetime of one scope. The constructor clears and checks the
 * camera's quarantine state, then runs Init with recovery for invalid-address failures, then
 * refuses cameras another controller holds, then loads user settings. Dispose hands buffer
 * ownership back to the system before DeInit, unless the camera is out of service. The frame-rate
 * and pixel-format getters read live camera nodes through the same handle.
 */
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using SpinnakerNET.GenApi;
using TelnoRen.Model.Interfaces.Messages;

namespace MelraLin.Video.Spinnaker;

public sealed class SpinnakerOpenScope: ICameraOpenScope, IDisposable
{
	private const int InvalidAddressErrorCode = -1015;

	private readonly SpinnakerNET.IManagedCamera _camera;
	private bool _isDisposed;

	public SpinnakerOpenScope(SpinnakerNET.IManagedCamera camera, VideoSourceSpinnaker videoSource, VideoSourceConfiguratorSpinnaker configurator)
		: this(camera, videoSource, configurator, new SpinnakerGigEAddressNodes(camera))
	{
	}

	internal SpinnakerOpenScope(SpinnakerNET.IManagedCamera camera, VideoSourceSpinnaker videoSource, VideoSourceConfiguratorSpinnaker configurator, IGigEAddressNodes addressNodes)
	{
		_camera = camera;
		VideoSource = videoSource;

		// Return-to-service runs before the quarantine check, so a camera whose quarantine can be
		// lifted here is not rejected by the check that follows.
		SpinnakerCameraQuarantine.TryReturnToService(videoSource.Identifier, true);
		SpinnakerCameraQuarantine.ThrowIfQuarantined(videoSource.Identifier);
		try
		{
			NodeMap = _camera.Init();
		}
		catch (SpinnakerNET.SpinnakerException ex) when ((int)ex.ErrorCode == InvalidAddressErrorCode && !addressNodes.IsWrongSubnet)
		{
			// Reached only when the address is not on a wrong subnet. Init is retried up to ten
			// times. On success it breaks before the sleep, so the 500 ms pause follows only
			// failed attempts, for at most about 5 s of waiting.
			for (var i = 0; i < 10; i++)
			{
				try
				{
					NodeMap = _camera.Init();
					break;
				}
				catch (Exception attemptException)
				{
					Log.Video.Debug(attemptException, $"Camera init attempt {i + 1} failed");
					try
					{
						// A failed attempt may leave the camera half initialized, so it is
						// deinitialized before the next try. Errors here are ignored so the loop
						// keeps going.
						if (_camera.IsInitialized())
							_camera.DeInit();
					}
					catch { }
				}

				Thread.Sleep(500.ms());
			}

			// If all ten retries failed, one last Init runs outside any handler, and its exception
			// reaches the caller.
			if (NodeMap == null)
				NodeMap = _camera.Init();
		}
		catch (SpinnakerNET.SpinnakerException ex) when ((int)ex.ErrorCode == InvalidAddressErrorCode)
		{
			var messageBox = new TelnoRenQuestionDialogMessage("Failed to connect to camera", "The address configuration of the camera is invalid, do you want to try to automatically configure the camera?\nPressing Yes will cause the camera to disappear from the system.\nIt may take a few seconds before it reappears.", MessageBoxButton.YesNo, true);

			// Result is read once Send returns. Yes reassigns the address, releases the camera and
			// throws the reassignment failure. No releases the camera and rethrows the original
			// error.
			Messenger.Default.Send(messageBox);
			if (messageBox.Result == MessageBoxResult.Yes)
			{
				Log.Video.Warn(ex, "Failed to init camera, trying to auto force IP");
				addressNodes.AutoForceIp();
				_camera?.DeInit();

				throw CameraNetworkAddress.ReassignmentOpenFailure(ex);
			}
			else
			{
				_camera.DeInit();
				throw;
			}
		}

		// This check reads NodeMap, so it has to follow a successful Init.
		ThrowIfControlledElsewhere(videoSource);

		try
		{
			configurator.LoadUserSettings();
			configurator.ApplyGammaDefaults();
			configurator.TrySetPersistentIpSettings();
		}
		catch (Exception ex)
		{
			// Settings errors are logged and swallowed, and the scope stays usable, unless the
			// camera has become quarantined meanwhile, in which case the error is rethrown.
			if (SpinnakerCameraQuarantine.IsQuarantined(videoSource.Identifier))
			{
				Log.Video.Warn(ex, "Failed to load settings and could not confirm the camera transport had stopped");
				throw;
			}

			Log.Video.Error(ex, "Failed to load settings");
		}
	}

	public SpinnakerNET.IManagedCamera Camera => _camera;

	public INodeMap NodeMap { get; }

	public VideoSourceSpinnaker VideoSource { get; }

	public void Dispose()
	{
		if (_isDisposed)
			return;

		// A non-null note means the camera must stay initialized. It is marked disposed without
		// DeInit, so a later Dispose does nothing.
		var outOfServiceReason = SpinnakerCameraQuarantine.OutOfServiceNote(VideoSource.Identifier);
		if (outOfServiceReason != null)
		{
			Log.Video.Warn("Leaving the camera initialized because " + outOfServiceReason + "; skipping buffer ownership handover and DeInit");
			_isDisposed = true;
			return;
		}

		try
		{
			// Clear owned buffers before DeInit to prevent "Externally owned buffers are still queued" errors on reinitialize
			try
			{
				if (_camera.IsValid())
				{
					Log.Video.Trace("Clearing user buffer state before camera DeInit to prevent re-init errors");

					// First check if there are user buffers
					var userBufferCount = _camera.GetUserBufferCount();
					if (userBufferCount > 0)
					{
						Log.Video.Trace($"Found {userBufferCount} user buffers - switching to SYSTEM ownership to clear");

						// Switch ownership to SYSTEM which forces us to flush retrieved buffers
						_camera.SetBufferOwnership(SpinnakerNET.BufferOwnership.System);

						// Verify the state has been cleared
						var userBufferCountAfter = _camera.GetUserBufferCount();
						Log.Video.Trace($"After ownership switch: UserBufferCount={userBufferCountAfter}");

						if (userBufferCountAfter == 0)
							Log.Video.Trace("Successfully cleared user buffer state - should prevent re-init errors");
						else
							Log.Video.Warn($"User buffer state not fully cleared: still {userBufferCountAfter} buffers");
					}
					else
						Log.Video.Trace("No user buffers found - no cleanup needed");
				}
			}
			catch (Exception ex)
			{
				Log.Video.Warn(ex, "Failed to clear user buffer state during camera disposal");
			}

			_camera.DeInit();
		}
		finally
		{
			// Set even when DeInit throws, so Dispose never retries DeInit.
			_isDisposed = true;
		}
	}

	public double GetCurrentFrameRate()
	{
		// Returns 0 when the camera exposes no AcquisitionFrameRate node.
		return _camera.AcquisitionFrameRate?.Value ?? 0;
	}

	public double GetMaxFrameRate()
	{
		return _camera.AcquisitionFrameRate?.Max ?? 0;
	}

	public ImagePixelFormatEnum? GetCurrentPixelFormat()
	{
		try
		{
			if (_camera?.PixelFormat != null)
			{
				var spinnakerFormat = _camera.PixelFormat.Value;
				if (spinnakerFormat.String != null)
				{
					// The enum is parsed from the node's symbolic name. A name with no matching
					// enum member throws, is logged below, and yields null.
					var spinnakerPixelFormat = Enum.Parse<SpinnakerNET.PixelFormatEnums>(spinnakerFormat.String!);
					return SpinnakerNativeImage.GetPixelFormat(spinnakerPixelFormat);
				}
			}
		}
		catch (Exception ex)
		{
			Log.Video.Warn(ex, "Failed to get current pixel format from camera");
		}

		return null;
	}

	private static readonly string[] AccessStatusesWithoutControl = ["OpenReadOnly", "ReadOnly", "NoAccess", "Busy"];

	private static readonly string[] AccessStatusesWithControl = ["OpenReadWrite", "ReadWrite"];

	/// <summary>
	/// A UserSetSelector that is readable but not writable right after Init hints that another
	/// controller holds the camera. Only GigE Vision devices are checked further, by reading
	/// DeviceAccessStatus. Any error while probing is logged and treated as not controlled
	/// elsewhere.
	/// </summary>
	private void ThrowIfControlledElsewhere(VideoSourceSpinnaker videoSource)
	{
		string? accessStatus;
		try
		{
			var persistentProfileNode = NodeMap?.GetNode<IEnum>("UserSetSelector");
			if (persistentProfileNode?.IsReadable != true
				|| persistentProfileNode.IsWritable)
				return;

			var tlDeviceNodeMap = ((SpinnakerNET.IManagedCameraBase)_camera).GetTLDeviceNodeMap();
			if (!EnumIs(tlDeviceNodeMap.GetNode<IEnum>("DeviceType"), "GigEVision"))
				return;

			var accessStatusNode = tlDeviceNodeMap.GetNode<IEnum>("DeviceAccessStatus");
			accessStatus = AccessStatusesWithoutControl.FirstOrDefault(entryName => EnumIs(accessStatusNode, entryName));
			// The status matched none of the no-control entries, so opening goes on and only the
			// observed status, or "unknown", is logged.
			if (accessStatus == null)
			{
				var holder = AccessStatusesWithControl.FirstOrDefault(entryName => EnumIs(accessStatusNode, entryName)) ?? "unknown";
				Log.Video.Info($"UserSetSelector is not writable right after Init, but the camera access status is {holder}");
				return;
			}
		}
		catch (Exception ex)
		{
			Log.Video.Warn(ex, "Could not tell whether another program or computer controls the camera");
			return;
		}

		try
		{
			// Released before throwing so the handle is not left initialized. A failed release is
			// only logged.
			_camera.DeInit();
		}
		catch (SpinnakerNET.SpinnakerException releaseException)
		{
			Log.Video.Warn(releaseException, "Failed to release a camera that another program or computer controls");
		}

		var exception = new Video.Core.CameraControlledElsewhereException(videoSource.Name);
		Log.Video.Warn($"{exception.Message} Camera access status: {accessStatus}");
		throw exception;
	}

	private static bool EnumIs(IEnum? node, string entryName)
	{
		if (node == null || !node.IsReadable)
			return false;

		var entry = node.GetEntryByName(entryName);
		// True only when the named entry exists and its value equals the node's current value. A
		// null node, an unreadable node or a missing entry gives false.
		return entry != null && entry.Value == node.Value;
	}
}

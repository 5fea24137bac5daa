/*
 * Opens one Prosilica GigE camera through the Pv interop layer, brings it to a known
 * configuration, and exposes its attributes both as typed setting objects and through key-based
 * lookups. The constructor first builds every setting wrapper. Then, under _syncRoot, it reads the
 * camera info and IP settings, opens the camera with master access, caps the region settings at
 * the sensor size, and runs LoadSettings followed by ApplyGammaDefaults. Any failure there
 * disposes the handle and is rethrown wrapped. Region changes run the sanitize callbacks, which
 * realign the region, refresh FrameSize and recompute stream bandwidth; Dispose releases the
 * handle once.
 */
using System.Diagnostics.CodeAnalysis;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.PvApi.Error;
using MelraLin.Video.PvApi.Interop;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using MelraLin.Win32;
using MotionCatalyst.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace MelraLin.Video.PvApi;

public sealed class ProsilicaGigECameraOpenScope : IProsilicaGigEConfigurator, IDisposable
{
	/// <summary>
	/// Region offsets and sizes are kept at multiples of this value: the sanitize methods round
	/// down to it, and it is also the minimum width and height.
	/// </summary>
	private const int ImageSizeAlignmentFactor = 4;
	/// <summary>
	/// Read from the camera once at open; caps RegionY and RegionHeight and is the base for the
	/// height left after a Y offset.
	/// </summary>
	private readonly uint _sensorHeight;
	/// <summary>
	/// Read from the camera once at open; caps RegionX and RegionWidth and is the base for the
	/// width left after an X offset.
	/// </summary>
	private readonly uint _sensorWidth;
	private readonly VideoSourceSettingsProsilicaGigE _settings;
	/// <summary>
	/// May be null; invoked on every FrameSize write.
	/// </summary>
	private readonly Action _handleCameraFrameSizeChanged;
	/// <summary>
	/// Backing field of FrameSize, written only through the property setter so that each update
	/// fires the frame-size callback.
	/// </summary>
	private uint _frameSize;
	/// <summary>
	/// Handle from CameraOpen; it is disposed by Dispose, or by the constructor's catch block if
	/// opening or loading fails.
	/// </summary>
	private readonly tPvHandle _handle;
	private readonly tPvIpSettings _ipSettings;
	/// <summary>
	/// Back the typed-key Get, Set and Exists methods and are filled only through
	/// AddSettingsHandler, so a key that was never added makes those methods throw
	/// ArgumentOutOfRangeException.
	/// </summary>
	private readonly Dictionary<ProsilicaFloatValueSetting, ProsilicaGigESettingFloatValue> _settingsDictFloat = new();
	private readonly Dictionary<ProsilicaModeValueSetting, ProsilicaGigESettingEnumValue> _settingsDictModes = new();
	private readonly Dictionary<ProsilicaUIntValueSetting, ProsilicaGigESettingUIntValue> _settingsDictUInt = new();
	/// <summary>
	/// Within this class it is taken only inside CaptureStart, nested inside _syncRoot.
	/// </summary>
	private readonly object _synchronizeClocks = new();
	/// <summary>
	/// Serializes Pv calls made through this instance; nested methods such as RunCommand enter it
	/// again on the same thread, which System.Threading.Lock allows.
	/// </summary>
	private readonly System.Threading.Lock _syncRoot = new();
	/// <summary>
	/// Its UniqueId is set from the source identifier, then CameraInfoEx overwrites the whole
	/// struct with the camera's data.
	/// </summary>
	private readonly tPvCameraInfoEx _info;
	/// <summary>
	/// Set once Dispose has run, so later Dispose calls do nothing.
	/// </summary>
	private bool _isDisposed;
	/// <summary>
	/// videoSource and settings must be non-null; the callback may be null. Everything after the
	/// wrappers are built runs under _syncRoot, and an exception from the camera calls or the
	/// settings load disposes any opened handle and is rethrown as VideoExceptionProsilicaGigE
	/// naming the camera.
	/// </summary>
	public ProsilicaGigECameraOpenScope(VideoSourceProsilicaGigE videoSource, VideoSourceSettingsProsilicaGigE settings, Action? handleCameraFrameSizeChanged)
	{
		ArgumentNullException.ThrowIfNull(videoSource);
		_settings = settings ?? throw new ArgumentNullException(nameof(settings));
		_handleCameraFrameSizeChanged = handleCameraFrameSizeChanged;

		// This conversion runs before the try block, so if it throws the exception escapes
		// unwrapped.
		_info.UniqueId = Convert.ToUInt32(videoSource.Identifier);
		PixelFormat = new ProsilicaGigESettingEnumValue(
			"PixelFormat",
			ProsilicaModeValueSetting.PixelFormat,
			this
		);

		// The pre-change lambda truncates toward zero, so 29.7 becomes 29; the increment of 1
		// matches whole frame rates.
		FrameRate = new ProsilicaGigESettingFloatValue(
			"FrameRate",
			ProsilicaFloatValueSetting.FrameRate,
			this)
		{
			Increment = 1f,
			ValuePreChangeCheck = static f => (int)f
		};

		ExposureMode = new ProsilicaGigESettingEnumValue(
			"ExposureMode",
			ProsilicaModeValueSetting.ExposureMode,
			this
		);

		// Exposure is capped at 10000 by OverrideMax and moves in steps of 25; ExposureAutoMax and
		// ExposureAutoMin copy the same cap.
		ExposureValue = new ProsilicaGigESettingUIntValue(
			"ExposureValue",
			ProsilicaUIntValueSetting.ExposureValue,
			this)
		{
			OverrideMax = 10000, Increment = 25
		};

		ExposureAutoTolerance = new ProsilicaGigESettingUIntValue(
			"ExposureAutoAdjustTol",
			ProsilicaUIntValueSetting.ExposureAutoTolerance,
			this
		);

		ExposureAutoAlgorithm = new ProsilicaGigESettingEnumValue(
			"ExposureAutoAlg",
			ProsilicaModeValueSetting.ExposureAutoAlgorithmMode,
			this
		);

		ExposureAutoMax = new ProsilicaGigESettingUIntValue(
			"ExposureAutoMax",
			ProsilicaUIntValueSetting.ExposureAutoMax,
			this)
		{
			OverrideMax = ExposureValue.OverrideMax
		};

		ExposureAutoMin = new ProsilicaGigESettingUIntValue(
			"ExposureAutoMin",
			ProsilicaUIntValueSetting.ExposureAutoMin,
			this)
		{
			OverrideMax = ExposureValue.OverrideMax
		};

		ExposureAutoOutliers = new ProsilicaGigESettingUIntValue(
			"ExposureAutoOutliers",
			ProsilicaUIntValueSetting.ExposureAutoOutliers,
			this
		);

		ExposureAutoRate = new ProsilicaGigESettingUIntValue(
			"ExposureAutoRate",
			ProsilicaUIntValueSetting.ExposureAutoRate,
			this
		);

		ExposureAutoTarget = new ProsilicaGigESettingUIntValue(
			"ExposureAutoTarget",
			ProsilicaUIntValueSetting.ExposureAutoTarget,
			this
		);

		GainMode = new ProsilicaGigESettingEnumValue(
			"GainMode",
			ProsilicaModeValueSetting.GainMode,
			this
		);

		GainValue = new ProsilicaGigESettingUIntValue(
			"GainValue",
			ProsilicaUIntValueSetting.GainValue,
			this)
		{
			Increment = 1
		};

		GainAutoTolerance = new ProsilicaGigESettingUIntValue(
			"GainAutoAdjustTol",
			ProsilicaUIntValueSetting.GainAutoTolerance,
			this
		);

		GainAutoMax = new ProsilicaGigESettingUIntValue(
			"GainAutoMax",
			ProsilicaUIntValueSetting.GainAutoMax,
			this
		);

		GainAutoMin = new ProsilicaGigESettingUIntValue(
			"GainAutoMin",
			ProsilicaUIntValueSetting.GainAutoMin,
			this
		);

		GainAutoOutliers = new ProsilicaGigESettingUIntValue(
			"GainAutoOutliers",
			ProsilicaUIntValueSetting.GainAutoOutliers,
			this
		);

		GainAutoRate = new ProsilicaGigESettingUIntValue(
			"GainAutoRate",
			ProsilicaUIntValueSetting.GainAutoRate,
			this
		);

		GainAutoTarget = new ProsilicaGigESettingUIntValue(
			"GainAutoTarget",
			ProsilicaUIntValueSetting.GainAutoTarget,
			this
		);

		WhiteBalanceMode = new ProsilicaGigESettingEnumValue(
			"WhitebalMode",
			ProsilicaModeValueSetting.WhiteBalance,
			this
		);

		WhiteBalanceBlueValue = new ProsilicaGigESettingUIntValue(
			"WhitebalValueBlue",
			ProsilicaUIntValueSetting.WhiteBalanceBlueValue,
			this)
		{
			Increment = 1
		};

		WhiteBalanceRedValue = new ProsilicaGigESettingUIntValue(
			"WhitebalValueRed",
			ProsilicaUIntValueSetting.WhiteBalanceRedValue,
			this)
		{
			Increment = 1
		};

		WhiteBalanceAutoTolerance = new ProsilicaGigESettingUIntValue(
			"WhitebalAutoAdjustTol",
			ProsilicaUIntValueSetting.WhiteBalanceAutoTolerance,
			this
		);

		WhiteBalanceAutoRate = new ProsilicaGigESettingUIntValue(
			"WhitebalAutoRate",
			ProsilicaUIntValueSetting.WhiteBalanceAutoRate,
			this
		);

		// X and Y offsets step by 4. After a change, SanitizeXYRegion realigns them and shrinks
		// width and height to what still fits beside the offset.
		RegionX = new ProsilicaGigESettingUIntValue(
			"RegionX",
			ProsilicaUIntValueSetting.RegionX,
			this)
		{
			Increment = ImageSizeAlignmentFactor,
			ValuePostChangeCheck = SanitizeXYRegion
		};

		RegionY = new ProsilicaGigESettingUIntValue(
			"RegionY",
			ProsilicaUIntValueSetting.RegionY,
			this)
		{
			Increment = ImageSizeAlignmentFactor,
			ValuePostChangeCheck = SanitizeXYRegion
		};

		// Width and height step by 4 with a floor of 4. Their post-change check rounds them down
		// to a multiple of 4 and recomputes frame size and bandwidth.
		RegionWidth = new ProsilicaGigESettingUIntValue(
			"Width",
			ProsilicaUIntValueSetting.RegionWidth,
			this)
		{
			Increment = ImageSizeAlignmentFactor, OverrideMin = ImageSizeAlignmentFactor, ValuePostChangeCheck = SanitizeWidthHeightRegion
		};

		RegionHeight = new ProsilicaGigESettingUIntValue(
			"Height",
			ProsilicaUIntValueSetting.RegionHeight,
			this)
		{
			Increment = ImageSizeAlignmentFactor,
			OverrideMin = ImageSizeAlignmentFactor,
			ValuePostChangeCheck = SanitizeWidthHeightRegion
		};

		EdgeFilter = new ProsilicaGigESettingEnumValue(
			"EdgeFilter",
			ProsilicaModeValueSetting.EdgeFilter,
			this
		);

		Gamma = new ProsilicaGigESettingFloatValue(
			"Gamma",
			ProsilicaFloatValueSetting.Gamma,
			this
		);

		// Held through the whole open-and-load sequence until the constructor returns or throws.
		using var _ = _syncRoot.EnterScope();
		try
		{
			// The out argument replaces _info entirely. _info.UniqueId is copied as an argument
			// before the call, so the value set above is the one sent.
			var pvStatus = Pv.CameraInfoEx(_info.UniqueId, out _info, (uint)Marshal.SizeOf<tPvCameraInfoEx>());
			ProsilicaGigEError.ThrowExceptionForError(
				VideoErrorEnum.CameraNotFound,
				pvStatus,
				"CameraInfoEx failed" + this);
			pvStatus = Pv.CameraIpSettingsGet(_info.UniqueId, out _ipSettings);
			ProsilicaGigEError.ThrowExceptionForError(
				VideoErrorEnum.CameraNotFound,
				pvStatus,
				"CameraIpSettingsGet failed" + this);
			// The status is checked here before the null check below, and a failure is reported as
			// CameraNotFound.
			pvStatus = Pv.CameraOpen(_info.UniqueId, tAccessFlags.eAccessMaster, out _handle);
			ProsilicaGigEError.ThrowExceptionForError(
				VideoErrorEnum.CameraNotFound,
				pvStatus,
				"CameraOpen failed  " + this);

			// Even when the status check passes, a missing handle is treated as a failure.
			if (_handle is null)
			{
				throw new VideoExceptionProsilicaGigE("CameraOpen gave null handle", pvStatus);
			}

			_handle.LogProperties = _settings.LogProperties;

			// Read once; the region maxima and SanitizeXYRegion rely on these values for the life
			// of the instance.
			_sensorWidth = Handle.GetUIntAttribute("SensorWidth");
			_sensorHeight = Handle.GetUIntAttribute("SensorHeight");

			// Set before LoadSettings so the region limits are in place before any region value is
			// written.
			RegionX.OverrideMax = _sensorWidth;
			RegionY.OverrideMax = _sensorHeight;
			RegionWidth.OverrideMax = _sensorWidth;
			RegionHeight.OverrideMax = _sensorHeight;

			// Ensure that camera is in known good state before we start changing stuff
			LoadSettings();
			// Runs after LoadSettings, so when Gamma exists and the write succeeds it ends at 1.0
			// clamped to its range, whatever _settings.Gamma held.
			ApplyGammaDefaults();
		}
		catch (Exception ex)
		{
			// _handle can still be null if the failure came before or from CameraOpen.
			_handle?.Dispose();
			throw new VideoExceptionProsilicaGigE("ProsilicaGigECamera. Failed to open camera " + this, ex);
		}
	}
	public ProsilicaGigESettingFloatValue Gamma { get; }
	public ProsilicaGigESettingEnumValue EdgeFilter { get; }
	public ProsilicaGigESettingEnumValue ExposureAutoAlgorithm { get; }
	public ProsilicaGigESettingUIntValue ExposureAutoMax { get; }
	public ProsilicaGigESettingUIntValue ExposureAutoMin { get; }
	public ProsilicaGigESettingUIntValue ExposureAutoOutliers { get; }
	public ProsilicaGigESettingUIntValue ExposureAutoRate { get; }
	public ProsilicaGigESettingUIntValue ExposureAutoTarget { get; }
	public ProsilicaGigESettingUIntValue ExposureAutoTolerance { get; }
	public ProsilicaGigESettingEnumValue ExposureMode { get; }
	public ProsilicaGigESettingUIntValue ExposureValue { get; }
	public ProsilicaGigESettingFloatValue FrameRate { get; }
	/// <summary>
	/// Bytes per frame as last read from TotalBytesPerFrame; every set invokes the frame-size
	/// callback, even when the value is unchanged.
	/// </summary>
	public uint FrameSize
	{
		get => _frameSize;
		private set
		{
			_frameSize = value;
			_handleCameraFrameSizeChanged?.Invoke();
		}
	}
	public ProsilicaGigESettingUIntValue GainAutoMax { get; }
	public ProsilicaGigESettingUIntValue GainAutoMin { get; }
	public ProsilicaGigESettingUIntValue GainAutoOutliers { get; }
	public ProsilicaGigESettingUIntValue GainAutoRate { get; }
	public ProsilicaGigESettingUIntValue GainAutoTarget { get; }
	public ProsilicaGigESettingUIntValue GainAutoTolerance { get; }
	public ProsilicaGigESettingEnumValue GainMode { get; }
	public ProsilicaGigESettingUIntValue GainValue { get; }
	public ProsilicaGigESettingEnumValue PixelFormat { get; }
	public ProsilicaGigESettingUIntValue RegionHeight { get; }
	public ProsilicaGigESettingUIntValue RegionWidth { get; }
	public ProsilicaGigESettingUIntValue RegionX { get; }
	public ProsilicaGigESettingUIntValue RegionY { get; }
	public uint TimeStampFrequency { get; set; }
	public ProsilicaGigESettingUIntValue WhiteBalanceAutoRate { get; }
	public ProsilicaGigESettingUIntValue WhiteBalanceAutoTolerance { get; }
	public ProsilicaGigESettingUIntValue WhiteBalanceBlueValue { get; }
	public ProsilicaGigESettingEnumValue WhiteBalanceMode { get; }
	public ProsilicaGigESettingUIntValue WhiteBalanceRedValue { get; }
	public tPvHandle Handle => _handle;

	/// <summary>
	/// GetModeValue
	/// </summary>
	/// <param name="setting"></param>
	/// <returns></returns>
	public string GetModeValue(ProsilicaModeValueSetting setting)
	{
		// Each typed lookup below follows one pattern: it finds the handler registered for the key
		// and reads or writes through it. A key with no handler throws ArgumentOutOfRangeException
		// instead of returning a default.
		if (_settingsDictModes.TryGetValue(setting, out var e))
		{
			return e.Value;
		}
		throw new ArgumentOutOfRangeException(nameof(setting));
	}

	public bool GetModeSettingExists(ProsilicaModeValueSetting setting)
	{
		// Existence is checked against the live camera by attribute name, not by whether a handler
		// is registered.
		if (_settingsDictModes.TryGetValue(setting, out var e))
		{
			return CheckIfSettingExists(e.SettingName);
		}
		throw new ArgumentOutOfRangeException(nameof(setting));
	}

	/// <summary>
	/// GetModeValueRange
	/// </summary>
	/// <param name="setting"></param>
	/// <returns></returns>
	public ReadOnlyCollection<string> GetModeValueRange(ProsilicaModeValueSetting setting)
	{
		if (_settingsDictModes.TryGetValue(setting, out var e))
		{
			return e.AvailableValues;
		}
		throw new ArgumentOutOfRangeException(nameof(setting));
	}

	/// <summary>
	/// SetModeValue
	/// </summary>
	/// <param name="setting"></param>
	/// <param name="value"></param>
	public void SetModeValue(ProsilicaModeValueSetting setting, string value)
	{
		if (_settingsDictModes.TryGetValue(setting, out var e))
		{
			// The write goes through the handler object rather than straight to the camera.
			e.Value = value;
		}
		else
		{
			throw new ArgumentOutOfRangeException(nameof(setting));
		}
	}

	/// <summary>
	/// GetFloatSettingRange
	/// </summary>
	/// <param name="setting"></param>
	/// <returns></returns>
	public MinMaxIncValue<float> GetFloatSettingRange(ProsilicaFloatValueSetting setting)
	{
		if (_settingsDictFloat.TryGetValue(setting, out var e))
		{
			return e.MinMaxIncRange;
		}
		throw new ArgumentOutOfRangeException(nameof(setting));
	}

	public void SetFloatSettingValue(ProsilicaFloatValueSetting setting, float value)
	{
		if (_settingsDictFloat.TryGetValue(setting, out var e))
		{
			e.Value = value;
		}
		else
		{
			throw new ArgumentOutOfRangeException(nameof(setting));
		}
	}

	public bool GetFloatSettingExists(ProsilicaFloatValueSetting setting)
	{
		if (_settingsDictFloat.TryGetValue(setting, out var e))
		{
			return CheckIfSettingExists(e.SettingName);
		}
		throw new ArgumentOutOfRangeException(nameof(setting));
	}

	/// <summary>
	/// GetFloatSettingValue
	/// </summary>
	/// <param name="setting"></param>
	/// <returns></returns>
	public float GetFloatSettingValue(ProsilicaFloatValueSetting setting)
	{
		if (_settingsDictFloat.TryGetValue(setting, out var e))
		{
			return e.Value;
		}
		throw new ArgumentOutOfRangeException(nameof(setting));
	}

	/// <summary>
	/// GetIntSettingRange
	/// </summary>
	/// <param name="setting"></param>
	/// <returns></returns>
	public MelraLin.Utils.MinMaxIncValue<uint> GetIntSettingRange(ProsilicaUIntValueSetting setting)
	{
		if (_settingsDictUInt.TryGetValue(setting, out var e))
		{
			return e.MinMaxRange;
		}
		throw new ArgumentOutOfRangeException(nameof(setting));
	}

	/// <summary>
	/// SetUIntSettingValue
	/// </summary>
	/// <param name="setting"></param>
	/// <param name="value"></param>
	/// <exception cref="ArgumentOutOfRangeException"></exception>
	public void SetUIntSettingValue(ProsilicaUIntValueSetting setting, uint value)
	{
		if (_settingsDictUInt.TryGetValue(setting, out var e))
		{
			e.Value = value;
		}
		else
		{
			throw new ArgumentOutOfRangeException(nameof(setting));
		}
	}

	/// <summary>
	/// GetIntSettingValue
	/// </summary>
	/// <param name="setting"></param>
	/// <returns></returns>
	public uint GetIntSettingValue(ProsilicaUIntValueSetting setting)
	{
		if (_settingsDictUInt.TryGetValue(setting, out var e))
		{
			return e.Value;
		}
		throw new ArgumentOutOfRangeException(nameof(setting));
	}

	/// <summary>
	/// GetUIntSettingExists
	/// </summary>
	/// <param name="setting"></param>
	/// <returns></returns>
	public bool GetUIntSettingExists(ProsilicaUIntValueSetting setting)
	{
		if (_settingsDictUInt.TryGetValue(setting, out var e))
		{
			return CheckIfSettingExists(e.SettingName);
		}
		throw new ArgumentOutOfRangeException(nameof(setting));
	}

	/// <summary>
	/// The indexer replaces any earlier handler for the same key, so the last registration wins.
	/// </summary>
	public void AddSettingsHandler(ProsilicaModeValueSetting setting, ProsilicaGigESettingEnumValue settingHandler)
	{
		_settingsDictModes[setting] = settingHandler;
	}
	public void AddSettingsHandler(ProsilicaFloatValueSetting setting, ProsilicaGigESettingFloatValue settingHandler)
	{
		_settingsDictFloat[setting] = settingHandler;
	}
	public void AddSettingsHandler(ProsilicaUIntValueSetting setting, ProsilicaGigESettingUIntValue settingHandler)
	{
		_settingsDictUInt[setting] = settingHandler;
	}

	/// <summary>
	/// CaptureEnd
	/// </summary>
	public void CaptureEnd()
	{
		using var _ = _syncRoot.EnterScope();
		var pvStatus = Pv.CaptureEnd(Handle);
		ProsilicaGigEError.ThrowExceptionForError(
			pvStatus,
			"CaptureEnd failed for camera " + this);
	}

	/// <summary>
	/// CaptureStart
	/// </summary>
	/// <exception cref="VideoExceptionProsilicaGigE"></exception>
	public void CaptureStart()
	{
		using var _ = _syncRoot.EnterScope();
		// Both locks are held around CaptureStart, with _synchronizeClocks taken inside _syncRoot;
		// any code that takes both should keep that order so the two cannot deadlock.
		lock (_synchronizeClocks)
		{
			var pvStatus = Pv.CaptureStart(Handle);
			ProsilicaGigEError.ThrowExceptionForError(
				pvStatus,
				"CaptureStart failed for camera " + this);
		}
	}

	public void ClearQueue()
	{
		// Unlike most camera calls in this class, this one does not take _syncRoot.
		var pvStatus = Pv.CaptureQueueClear(Handle);
		ProsilicaGigEError.ThrowExceptionForError(
			pvStatus,
			"CaptureQueueClear failed");
	}

	public double GetCurrentFrameRate()
	{
		// Reads the camera's measured rate attribute, not the configured FrameRate, and takes no
		// lock.
		return Handle.GetFloatAttribute("StatFrameRate");
	}

	public ImagePixelFormatEnum? GetCurrentPixelFormat()
	{
		try
		{
			var pixelFormatName = PixelFormat.Value;
			if (string.IsNullOrEmpty(pixelFormatName))
				return null;
			// The camera's name is matched to the interop enum by prefixing "eFmt", so "Mono8"
			// parses as eFmtMono8. A name with no such member logs a warning and yields null.
			if (!Enum.TryParse<tImageFormat>("eFmt" + pixelFormatName, out var result))
			{
				Log.Video.Warn($"Unknown pixel format: {pixelFormatName}");
				return null;
			}
			return ProsilicaGigEPixelFormatHelper.GetImagePixelFormatApproximate(result);
		}
		catch (Exception ex)
		{
			// Any failure reading the setting is logged and reported as null rather than thrown.
			Log.Video.Warn(ex, "Failed to get current pixel format from camera");
			return null;
		}
	}

	public int GetCurrentSettingsMaxFps()
	{
		using var _ = _syncRoot.EnterScope();
		// Rounds the configured rate up, so 29.2 gives 30 and 30.0 stays 30.
		return (int)Math.Ceiling(FrameRate.Value);
	}

	/// <summary>
	/// GetEnumAttribute
	/// </summary>
	/// <param name="key"></param>
	/// <returns></returns>
	/// <exception cref="VideoExceptionProsilicaGigE"></exception>
	public string GetEnumAttribute(string key)
	{
		var sb = new StringBuilder(1024);
		using (_syncRoot.EnterScope())
		{
			var status = tErr.eErrBadParameter;
			uint count;
			// count starts at 1025, above the 1024-character capacity, so the first pass always
			// calls AttrEnumGet. A reported count below the capacity means the value fit and ends
			// the loop.
			for (count = 1024 + 1; count > sb.Capacity; sb = new StringBuilder(sb.Capacity * 2))
			{
				status = Pv.AttrEnumGet(Handle, key, sb, (uint)sb.Capacity, out count);
				if (count < sb.Capacity)
				{
					break;
				}
			}
			// Only the last call's status is checked; any nonzero status throws
			// CameraApiPropertyError naming the key.
			if (status != 0)
			{
				throw new VideoExceptionProsilicaGigE(VideoErrorEnum.CameraApiPropertyError, status,
					"ProsilicaGigECamera.GetEnumAttribute: could not get " + key);
			}
		}

		// Logging happens after the lock is released.
		if (Handle.LogProperties)
		{
			Log.Video.Info($"{key} - {sb}");
		}

		return sb.ToString();
	}
	/// <summary>
	/// GetEnumAttribute
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="key"></param>
	/// <returns></returns>
	/// <exception cref="ArgumentException"></exception>
	/// <exception cref="VideoExceptionProsilicaGigE"></exception>
	public T? GetEnumAttribute<T>(string key) where T : struct, IConvertible
	{
		// The struct and IConvertible constraint still admits non-enum types, so this runtime
		// check rejects them.
		if (!typeof(T).IsEnum)
		{
			throw new ArgumentException("T must be an enumerated type");
		}
		var sb = new StringBuilder(1024);
		// Unlike the string overload, the lock is held until the method returns, including during
		// the matching below.
		using var _ = _syncRoot.EnterScope();
		var status = tErr.eErrBadParameter;
		uint count;
		for (count = 1024 + 1; count > sb.Capacity; sb = new StringBuilder(sb.Capacity * 2))
		{
			status = Pv.AttrEnumGet(Handle, key, sb, (uint)sb.Capacity, out count);
			if (count < sb.Capacity)
			{
				break;
			}
		}
		if (status != 0)
		{
			throw new VideoExceptionProsilicaGigE(VideoErrorEnum.CameraApiPropertyError, status,
				"ProsilicaGigECamera.GetEnumAttribute: could not get " + key);
		}
		// The camera returns a comma-separated list. Entries are tried in camera order, blank ones
		// are skipped, and the first enum member that matches wins.
		var lookingFor = sb.ToString().Split(',');
		var enumList = Enum.GetValues(typeof(T));
		foreach (var validationValue in lookingFor)
		{
			if (validationValue.Trim().Length == 0)
			{
				continue;
			}
			foreach (T e in enumList)
			{
				// A member matches when its name equals the trimmed entry ignoring case, or when
				// its name contains the entry; for example, the entry "Mono8" matches a member
				// named eFmtMono8 by containment. If several members qualify, the first in
				// Enum.GetValues order is returned.
				if (e.ToString(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture).Equals(
				        validationValue.Trim().ToLower(CultureInfo.InvariantCulture))
				    || e.ToString(CultureInfo.InvariantCulture).Contains(validationValue.Trim(),
					    StringComparison.CurrentCultureIgnoreCase))
				{
					return e;
				}
			}
		}
		// Reached when no entry matched any member.
		return null;
	}

	/// <summary>
	/// GetEnumAttributeRange
	/// </summary>
	/// <param name="key"></param>
	/// <returns></returns>
	/// <exception cref="VideoExceptionProsilicaGigE"></exception>
	public ReadOnlyCollection<string> GetEnumAttributeRange(string key)
	{
		var sb = new StringBuilder(1024);
		IList<string> strList;
		using (_syncRoot.EnterScope())
		{
			var status = tErr.eErrBadParameter;
			uint count;
			// This loop compares against half the capacity. With the starting count of 1025 and
			// capacity 1024 the first pass always runs, and a returned count below the capacity
			// ends it.
			for (count = 1024 + 1; count >= sb.Capacity / 2; sb = new StringBuilder(sb.Capacity * 2))
			{
				status = Pv.AttrRangeEnum(Handle, key, sb, (uint)sb.Capacity, out count);
				if (count < sb.Capacity)
				{
					break;
				}
			}
			if (status != 0)
			{
				throw new VideoExceptionProsilicaGigE(VideoErrorEnum.CameraApiPropertyError, status,
					"ProsilicaGigECamera.GetEnumAttributeRange: could not get " + key);
			}
		}

		// The result is split on commas without trimming, so entries keep any spaces the camera
		// put around them.
		strList = sb.ToString().Split(',').ToList();

		if (Handle.LogProperties)
		{
			Log.Video.Info($"{key} - {strList}");
		}

		return strList.AsReadOnly();
	}

	public MinMaxValue<float> GetFloatAttributeRange(string key)
	{
		using var _ = _syncRoot.EnterScope();

		// Reads the attribute's float bounds; a nonzero status throws CameraApiPropertyError.
		var status = Pv.AttrRangeFloat32(Handle, key, out float min, out float max);
		if (status != 0)
		{
			throw new VideoExceptionProsilicaGigE(VideoErrorEnum.CameraApiPropertyError, status,
				"ProsilicaGigECamera.GetFloatAttributeRange: could not get value of " + key);
		}
		if (Handle.LogProperties)
		{
			Log.Video.Info($"{key} - {min} - {max}");
		}

		return new MinMaxValue<float>(min, max);
	}

	public void StartAcquisition()
	{
		// The command runs under the lock, and RunCommand enters it again on the same thread.
		using var _ = _syncRoot.EnterScope();
		RunCommand("AcquisitionStart");
	}

	public void StopAcquisition()
	{
		using var _ = _syncRoot.EnterScope();
		RunCommand("AcquisitionStop");
	}

	public override string ToString()
	{
		// Gives the camera name and unique id, for example "Cam1 (5)"; the constructor and capture
		// methods append it to their error messages.
		return _info.CameraName + " (" + _info.UniqueId + ")";
	}
	private bool CheckIfSettingExists(string settingName)
	{
		// EdgeFilter is reported missing for the three listed Bayer formats without asking the
		// camera. Otherwise AttrExists success maps to true, NotFound to false, and any other
		// status to an exception.
		if (settingName == "EdgeFilter")
		{
			// Edgefiltering is not supported for Bayer8 and Bayer12Packed, they fail a silent error 18 (with slogo) at capture start
			if (PixelFormat.Value == "Bayer8" || PixelFormat.Value == "Bayer12Packed" || PixelFormat.Value == "Bayer16")
			{
				return false;
			}
		}
		var pvStatus = Pv.AttrExists(Handle, settingName);
		if (pvStatus == tErr.eErrSuccess)
		{
			return true;
		}
		if (pvStatus == tErr.eErrNotFound)
		{
			return false;
		}
		throw new VideoExceptionProsilicaGigE(VideoErrorEnum.CameraApiPropertyError, pvStatus,
			"ProsilicaGigECamera.CheckIfSettingExists: could not check if setting " + settingName + " exists ");
	}

	private void LoadSettings()
	{
		// Starts from a stored configuration: the factory one unless a profile name is given, so
		// the writes below begin from a known state. Each setting then takes the value from
		// _settings if set, otherwise its fallback where one is given, otherwise the loaded value
		// stays.
		if (_settings.LoadSettingsFromCameraProfile == null)
		{
			Handle.SetEnumAttribute("ConfigFileIndex", "Factory");
			RunCommand("ConfigFileLoad");
		}
		else
		{
			Handle.SetEnumAttribute("ConfigFileIndex", _settings.LoadSettingsFromCameraProfile);
			RunCommand("ConfigFileLoad");
		}
		Handle.SetEnumAttribute("FrameStartTriggerMode", "FixedRate");
		try
		{
			// A failure here is only logged; the automatic adjustment at the end of this method
			// may still change the packet size.
			Handle.SetUIntAttribute("PacketSize", 8228);
		}
		catch (Exception ex)
		{
			Log.Video.Warn(ex, "failed to set packetsize");
		}
		// Bandwidth is set for the loaded configuration before any individual setting is applied.
		SetCorrectStreamBytes();
		UpdateSettingSafely(EdgeFilter, _settings.EdgeFilter, () => "Sharpen1");
		UpdateSettingSafely(GainMode, _settings.GainMode, () => "Auto");
		UpdateSettingSafely(GainValue, _settings.GainValue);
		UpdateSettingSafely(GainAutoMin, _settings.GainAutoMin);
		UpdateSettingSafely(GainAutoMax, _settings.GainAutoMax, () => 21);
		UpdateSettingSafely(GainAutoOutliers, _settings.GainAutoOutliers);
		UpdateSettingSafely(GainAutoRate, _settings.GainAutoRate);
		UpdateSettingSafely(GainAutoTarget, _settings.GainAutoTarget);
		UpdateSettingSafely(GainAutoTolerance, _settings.GainAutoTolerance);
		UpdateSettingSafely(ExposureMode, _settings.ExposureMode, () => "Auto");
		UpdateSettingSafely(ExposureValue, _settings.ExposureValue, () => 2000);
		UpdateSettingSafely(Gamma, _settings.Gamma, () => 1.0f);
		// The fallback is computed when this line runs, from the frame-rate maximum at that
		// moment, before FrameRate itself is set. A maximum of 100 gives 10000; a maximum of 60
		// gives 16666 after truncation. The result is then clamped to the setting's range.
		UpdateSettingSafely(ExposureAutoMax, _settings.ExposureAutoMax, () => (uint)(1e+06 / FrameRate.MinMaxIncRange.Max));
		UpdateSettingSafely(ExposureAutoMin, _settings.ExposureAutoMin);
		UpdateSettingSafely(ExposureAutoAlgorithm, _settings.ExposureAutoAlgorithm);
		UpdateSettingSafely(ExposureAutoOutliers, _settings.ExposureAutoOutliers);
		UpdateSettingSafely(ExposureAutoRate, _settings.ExposureAutoRate);
		UpdateSettingSafely(ExposureAutoTarget, _settings.ExposureAutoTarget);
		UpdateSettingSafely(ExposureAutoTolerance, _settings.ExposureAutoTolerance);
		UpdateSettingSafely(WhiteBalanceMode, _settings.WhiteBalanceMode, () => "Auto");
		UpdateSettingSafely(WhiteBalanceBlueValue, _settings.WhiteBalanceBlueValue);
		UpdateSettingSafely(WhiteBalanceRedValue, _settings.WhiteBalanceRedValue);
		UpdateSettingSafely(WhiteBalanceAutoRate, _settings.WhiteBalanceAutoRate);
		UpdateSettingSafely(WhiteBalanceAutoTolerance, _settings.WhiteBalanceAutoTolerance);
		// X and Y go first: their post-change check lowers the width and height maxima to the
		// space left beside the offset before width and height are written.
		UpdateSettingSafely(RegionX, _settings.RegionX);
		UpdateSettingSafely(RegionY, _settings.RegionY);
		// With no configured size, the full sensor dimension is used and clamped to the range.
		UpdateSettingSafely(RegionWidth, _settings.RegionWidth, () => Handle.GetUIntAttribute("SensorWidth"));
		UpdateSettingSafely(RegionHeight, _settings.RegionHeight, () => Handle.GetUIntAttribute("SensorHeight"));
		// The fallback prefers Bayer8, then Mono8, among the formats the camera lists. If neither
		// is listed it returns null and the loaded format stays.
		UpdateSettingSafely(PixelFormat, _settings.PixelFormat, () =>
		{
			var matchedWithEnum = MatchWithEnum<tImageFormat>(GetEnumAttributeRange("PixelFormat"));
			if (matchedWithEnum.Contains(tImageFormat.eFmtBayer8))
				return ProsilicaGigEPixelFormatHelper.GetName(tImageFormat.eFmtBayer8);
			if (matchedWithEnum.Contains(tImageFormat.eFmtMono8))
				return ProsilicaGigEPixelFormatHelper.GetName(tImageFormat.eFmtMono8);
			Log.Video.Warn("camera does not have a supported pixel format, not setting any.");
			return (string?)null;
		});
		// Frame rate is applied last, after region and pixel format are written. With no
		// configured value it goes to its range maximum as read at that point.
		UpdateSettingSafely(FrameRate, _settings.FrameRate, () => FrameRate.MinMaxIncRange.Max);
		// When a save profile is named, the settings applied so far are stored in it, before the
		// packet-size adjustment below.
		if (_settings.SaveSettingsToCameraProfile != null)
		{
			Handle.SetEnumAttribute("ConfigFileIndex", _settings.SaveSettingsToCameraProfile);
			RunCommand("ConfigFileSave");
		}
		try
		{
			// A custom packet size takes priority; otherwise 8228 is used unless auto-adjustment
			// is skipped. Any failure, including the status exceptions thrown here, is caught
			// below and only logged.
			if (_settings.UseCustomGigePacketSize)
			{
				var pvStatus = Pv.CaptureAdjustPacketSize(Handle, _settings.CustomGigePacketSize);
				if (pvStatus != 0)
				{
					throw new VideoExceptionProsilicaGigE(VideoErrorEnum.FailedStartAcquisition, pvStatus, "CaptureAdjustPacketSize failed");
				}
				var packetSize = Handle.GetUIntAttribute("PacketSize");
				Log.Video.Info("Did CaptureAdjustPacketSize, set to " + packetSize.ToString());
			}
			else if (!_settings.SkipAutoAdjustPacketSize)
			{
				var pvStatus = Pv.CaptureAdjustPacketSize(Handle, 8228u);
				if (pvStatus != 0)
				{
					throw new VideoExceptionProsilicaGigE(VideoErrorEnum.FailedStartAcquisition, pvStatus, "CaptureAdjustPacketSize failed");
				}
				var packetSize = Handle.GetUIntAttribute("PacketSize");
				Log.Video.Info("Did CaptureAdjustPacketSize, set to " + packetSize.ToString());
			}
		}
		catch (Exception ex)
		{
			Log.Video.Warn(ex, "failed CaptureAdjustPacketSize");
		}
	}

	private void ApplyGammaDefaults()
	{
		try
		{
			// Check if camera has gamma support
			if (!CheckIfSettingExists(Gamma.SettingName))
			{
				return;
			}

			// Get gamma range and set to 1.0 (linear gamma) or closest available value
			var gammaRange = Gamma.MinMaxIncRange;
			// The target 1.0 is clamped into the camera's range, so a range of 0.5 to 0.8 would
			// give 0.8.
			var gammaValue = 1.0f.Clamp(gammaRange.Min, gammaRange.Max);
			Gamma.Value = gammaValue;
			Log.Video.Info("Camera gamma value set to 1.0");
		}
		catch (Exception ex)
		{
			Log.Video.Warn(ex, "Failed to apply gamma defaults - camera may not support gamma control");
		}
	}

	/// <summary>
	/// Uses the same equals-or-contains rule as GetEnumAttribute&lt;T&gt;, but keeps every match.
	/// One entry can therefore add several members, and the same member can appear more than once.
	/// </summary>
	private List<T> MatchWithEnum<T>(IEnumerable<string?> enumStrList) where T : struct, IConvertible
	{
		if (!typeof(T).IsEnum)
		{
			throw new ArgumentException("T must be an enumerated type");
		}
		var returnList = new List<T>();
		var enumList = Enum.GetValues(typeof(T));
		foreach (var validationValue in enumStrList)
		{
			foreach (T e in enumList)
			{
				if (e.ToString(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture).Equals(
				        validationValue!.Trim().ToLower(CultureInfo.InvariantCulture))
				    || e.ToString(CultureInfo.InvariantCulture).Contains(validationValue!.Trim(),
					    StringComparison.CurrentCultureIgnoreCase))
				{
					returnList.Add(e);
				}
			}
		}
		return returnList;
	}

	private void RunCommand(string command)
	{
		// Logs the command name when property logging is on, then runs the command under the lock.
		// A failing status is passed to ProsilicaGigEError with the command name as the message.
		if (Handle.LogProperties)
		{
			Log.Video.Info($"{command}");
		}

		using (_syncRoot.EnterScope())
		{
			var pvStatus = Pv.CommandRun(Handle, command);
			ProsilicaGigEError.ThrowExceptionForError(
				VideoErrorEnum.FailedStopAcquisition,
				pvStatus,
				command);
		}
	}

	private void SanitizeWidthHeightRegion()
	{
		// Rounds width and height down to a multiple of 4 (642 becomes 640), writing only when
		// there is a remainder. If that write re-enters this check, the value is already aligned
		// and no further write follows.
		var requestedWidth = RegionWidth.Value;
		if (requestedWidth % ImageSizeAlignmentFactor != 0)
		{
			RegionWidth.Value = requestedWidth - requestedWidth % ImageSizeAlignmentFactor;
		}

		var requestedHeight = RegionHeight.Value;
		if (requestedHeight % ImageSizeAlignmentFactor != 0)
		{
			RegionHeight.Value = requestedHeight - requestedHeight % ImageSizeAlignmentFactor;
		}
		
		// The region size changed, so the frame size and stream bandwidth are recomputed for it.
		UpdateFrameSize();
		SetCorrectStreamBytes();
	}

	private void SanitizeXYRegion()
	{
		// Rounds each offset down to a multiple of 4, then lowers the matching size maximum to the
		// sensor space left and clamps the size into it. For example, with a 1600-wide sensor an X
		// of 102 becomes 100, the width maximum becomes 1500, and a width of 1600 is clamped to
		// 1500.
		var regionX = RegionX.Value;
		if (regionX % ImageSizeAlignmentFactor != 0)
		{
			RegionX.Value = regionX - regionX % ImageSizeAlignmentFactor;
		}

		// The subtraction is unsigned, so it expects RegionX.Value to be no larger than
		// _sensorWidth, the maximum given to RegionX in the constructor.
		RegionWidth.OverrideMax = _sensorWidth - RegionX.Value;
		var widthMinMax = RegionWidth.MinMaxRange;
		RegionWidth.Value = RegionWidth.Value.Clamp(widthMinMax.Min, widthMinMax.Max);

		var regionY = RegionY.Value;
		if (regionY % ImageSizeAlignmentFactor != 0)
		{
			RegionY.Value = regionY - regionY % ImageSizeAlignmentFactor;
		}

		// The same unsigned rule applies here, with RegionY.Value against _sensorHeight.
		RegionHeight.OverrideMax = _sensorHeight - RegionY.Value;
		var heightMinMax = RegionHeight.MinMaxRange;
		RegionHeight.Value = RegionHeight.Value.Clamp(heightMinMax.Min, heightMinMax.Max);

		UpdateFrameSize();
		SetCorrectStreamBytes();
	}

	// On low level interfaces, like eth or firewire, the bandwidth is constrained by the bus
	// We have to figure out what framerate the bus can handle given our current framesize
	// and then respect that when setting the framerate and streambytespersecond
	private void SetCorrectStreamBytes()
	{
		try
		{
			// Bandwidth is first opened to the range maximum with the frame-rate constraint off.
			// FrameSize is then re-read, and the limit is set to 1.1 times the top frame rate
			// times the frame size, clamped to the attribute's range.
			Handle.SetEnumAttribute("BandwidthCtrlMode", "StreamBytesPerSecond");

			// Leave streambytespersecond high so that we don't limit FrameRate
			var streamBytesPerSecondRange = Handle.GetUIntAttributeRange("StreamBytesPerSecond");
			Handle.SetUIntAttribute("StreamBytesPerSecond", streamBytesPerSecondRange.Max);
			Pv.AttrBooleanSet(Handle, "StreamFrameRateConstrain", false);
			Log.Video.Info($"StreamBytesPerSecond max is {streamBytesPerSecondRange.Max}, FrameRate max is {FrameRate.MinMaxIncRange.Max}");
			
			UpdateFrameSize();
			Handle.SetUIntAttribute("StreamBytesPerSecond", streamBytesPerSecondRange.Max);

			// Set a conservative stream rate
			var reasonableStreamBytesPerSecond = (uint)Math.Ceiling(1.1 * FrameRate.MinMaxIncRange.Max * FrameSize);
			reasonableStreamBytesPerSecond = reasonableStreamBytesPerSecond.Clamp(
				streamBytesPerSecondRange.Min,
				streamBytesPerSecondRange.Max);

			Handle.SetUIntAttribute("StreamBytesPerSecond", reasonableStreamBytesPerSecond);
		}
		catch (Exception ex)
		{
			// A failure is logged and leaves whatever the last successful write set.
			Log.Video.Warn(ex, "Failed to set StreamBytesPerSecond");
		}
	}

	private void SetStringAttribute(string key, string value)
	{
		// Writes under the lock and throws CameraApiPropertyError on a nonzero status; logging
		// happens after the lock is released.
		using (_syncRoot.EnterScope())
		{
			var status = Pv.AttrStringSet(Handle, key, value);
			if (status != 0)
			{
				throw new VideoExceptionProsilicaGigE(VideoErrorEnum.CameraApiPropertyError, status,
					"ProsilicaGigECamera.SetStringAttribute: could not set " + key + " to " + value);
			}
		}

		if (Handle.LogProperties)
		{
			Log.Video.Info($"{key} - {value}");
		}
	}

	private void UpdateFrameSize()
	{
		// Goes through the FrameSize setter, so each call fires the frame-size callback.
		FrameSize = Handle.GetUIntAttribute("TotalBytesPerFrame");
	}

	private void UpdateSettingSafely(
		ProsilicaGigESettingEnumValue cameraSetting,
		string? setting,
		Func<string?>? fallbackValue = null)
	{
		try
		{
			// Writes nothing when the camera lacks the attribute. A configured value is written as
			// given. A fallback is written only when it is non-null and, ignoring case, among the
			// available values, so "auto" matches an offered "Auto". Errors are logged.
			if (!CheckIfSettingExists(cameraSetting.SettingName))
			{
				return; // Setting not supported by this camera, skip silently
			}

			if (setting != null)
			{
				// Use the provided setting value with validation
				cameraSetting.Value = setting;
			}
			else if (fallbackValue != null)
			{
				// Validate the fallback value against available options
				var availableValues = cameraSetting.AvailableValues;
				var validFallback = fallbackValue();
				if (validFallback != null && availableValues.Select(x => x.ToLowerInvariant()).Contains(validFallback.ToLowerInvariant()))
				{
					cameraSetting.Value = validFallback;
				}
			}
		}
		catch (Exception ex)
		{
			Log.Video.Warn(ex);
		}
	}

	private void UpdateSettingSafely(
		ProsilicaGigESettingFloatValue cameraSetting,
		float? setting,
		Func<float>? fallbackValue = null)
	{
		try
		{
			// A configured value is written as given. A fallback is first clamped to
			// MinMaxIncRange, so a fallback of 1.0 against a range of 0.4 to 0.9 writes 0.9.
			// Errors are logged.
			if (!CheckIfSettingExists(cameraSetting.SettingName))
			{
				return; // Setting not supported by this camera, skip silently
			}

			if (setting != null)
			{
				// Use the provided setting value
				cameraSetting.Value = (float)setting;
			}
			else if (fallbackValue != null)
			{
				// Clamp the fallback value to the camera's valid range
				var minMaxRange = cameraSetting.MinMaxIncRange;
				var clampedValue = fallbackValue().Clamp(minMaxRange.Min, minMaxRange.Max);
				cameraSetting.Value = clampedValue;
			}
		}
		catch (Exception ex)
		{
			Log.Video.Warn(ex);
		}
	}

	private void UpdateSettingSafely(
		ProsilicaGigESettingUIntValue cameraSetting,
		uint? setting,
		Func<uint>? fallbackValue = null)
	{
		try
		{
			// Same as the float overload but using MinMaxRange; a GainAutoMax fallback of 21
			// against a range of 0 to 12 would write 12.
			if (!CheckIfSettingExists(cameraSetting.SettingName))
			{
				return; // Setting not supported by this camera, skip silently
			}

			if (setting != null)
			{
				// Use the provided setting value
				cameraSetting.Value = (uint)setting;
			}
			else if (fallbackValue != null)
			{
				// Clamp the fallback value to the camera's valid range
				var minMaxRange = cameraSetting.MinMaxRange;
				var clampedValue = fallbackValue().Clamp(minMaxRange.Min, minMaxRange.Max);
				cameraSetting.Value = clampedValue;
			}
		}
		catch (Exception ex)
		{
			Log.Video.Warn(ex);
		}
	}

	public void Dispose()
	{
		// Repeat calls return at once. The flag is set in finally, so even if disposing the handle
		// throws, later calls do nothing.
		if (_isDisposed)
		{
			return;
		}
		try
		{
			// Disposing under the lock keeps the handle from being released in the middle of
			// another locked camera call.
			using var _ = _syncRoot.EnterScope();
			_handle?.Dispose();
		}
		finally
		{
			_isDisposed = true;
		}
	}
}

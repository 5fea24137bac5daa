using System.Runtime.InteropServices;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Core.GPU;

/// <summary>
/// NVIDIA GPU Memory Provider using NVML (NVIDIA Management Library).
/// Most accurate source for VRAM usage on NVIDIA GPUs.
/// </summary>
public sealed class NvidiaGpuMemoryProvider : IGpuMemoryProvider
{
	/// <summary>
	/// Resolved by the loader on first P/Invoke; a missing library surfaces as DllNotFoundException
	/// in Initialize.
	/// </summary>
	private const string NvmlDll = "nvml.dll";

	[DllImport(NvmlDll, EntryPoint = "nvmlInit_v2")]
	private static extern int nvmlInit_v2();

	[DllImport(NvmlDll, EntryPoint = "nvmlShutdown")]
	private static extern int nvmlShutdown();

	[DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetHandleByIndex_v2")]
	private static extern int nvmlDeviceGetHandleByIndex_v2(int index, ref nint device);

	[DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetMemoryInfo")]
	private static extern int nvmlDeviceGetMemoryInfo(nint device, ref NvmlMemory memory);

	/// <summary>
	/// Field order must match NVML's memory struct layout: total, free, used.
	/// </summary>
	private struct NvmlMemory
	{
		public ulong Total;
		public ulong Free;
		public ulong Used;
	}

	private nint _deviceHandle = nint.Zero;
	private bool _isInitialized;
	private bool _disposed;

	/// <summary>
	/// Gets whether the provider is available and initialized.
	/// </summary>
	public bool IsAvailable { get; private set; }

	/// <summary>
	/// Gets the vendor name this provider handles.
	/// </summary>
	public string VendorName => "NVIDIA";

	/// <summary>
	/// Initializes the NVML library and gets the device handle.
	/// </summary>
	public bool Initialize(int deviceIndex)
	{
		// Cached result after success; failures leave it false so Initialize can be retried.
		if (_isInitialized) return IsAvailable;

		try
		{
			// Initialize NVML
			int result = nvmlInit_v2();
			if (result != 0)
			{
				Log.Model.Debug($"NVML initialization failed with code {result}");
				return false;
			}

			// Get device handle
			result = nvmlDeviceGetHandleByIndex_v2(deviceIndex, ref _deviceHandle);
			if (result != 0)
			{
				Log.Model.Debug($"Failed to get NVIDIA device handle for index {deviceIndex}, code {result}");
				// Balances the successful nvmlInit_v2 so a failed handle lookup leaves no NVML
				// reference open.
				nvmlShutdown();
				return false;
			}

			_isInitialized = true;
			IsAvailable = true;
			Log.Model.Info($"NVIDIA GPU memory provider initialized for device {deviceIndex}");
			return true;
		}
		catch (DllNotFoundException)
		{
			Log.Model.Debug("NVML library (nvml.dll) not found - NVIDIA GPU monitoring unavailable");
			return false;
		}
		catch (Exception ex)
		{
			Log.Model.Warn(ex, "Failed to initialize NVIDIA GPU memory provider");
			return false;
		}
	}

	/// <summary>
	/// Gets memory information for the NVIDIA GPU.
	/// </summary>
	public GpuMemoryInfo? GetMemoryInfo()
	{
		// The handle check also covers calls after Dispose, which resets it to zero.
		if (!IsAvailable || _deviceHandle == nint.Zero) return null;

		try
		{
			NvmlMemory memory = default;
			int result = nvmlDeviceGetMemoryInfo(_deviceHandle, ref memory);
			
			// Any non-zero NVML code means failure; the struct contents are then not used.
			if (result != 0)
			{
				Log.Model.Debug($"Failed to get NVIDIA GPU memory info, code {result}");
				return null;
			}

			return new GpuMemoryInfo
			{
				TotalMemory = memory.Total,
				UsedMemory = memory.Used,
				FreeMemory = memory.Free
			};
		}
		catch (Exception ex)
		{
			Log.Model.Warn(ex, "Failed to get NVIDIA GPU memory information");
			return null;
		}
	}

	public void Dispose()
	{
		if (_disposed) return;

		// Shutdown only when init succeeded, matching each nvmlInit_v2 with one nvmlShutdown.
		if (_isInitialized)
		{
			try
			{
				nvmlShutdown();
			}
			catch (Exception ex) { Log.Model.Debug(ex, "Error shutting down NVML"); }
		}

		_deviceHandle = nint.Zero;
		_isInitialized = false;
		IsAvailable = false;
		_disposed = true;
	}
}

using System.Runtime.Versioning;
using MotionCatalyst.Logging;
using SharpDX.DXGI;

namespace MelraLin.Video.Core.GPU;

/// <summary>
/// Intel GPU Memory Provider.
/// Uses DXGI for total memory, with WMI performance counters and a DXGI video memory query for usage.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class IntelGpuMemoryProvider : IGpuMemoryProvider
{
	private bool _isInitialized;
	private bool _disposed;
	private Adapter1? _adapter;
	private string? _deviceDescription;

	/// <summary>
	/// Gets whether the provider is available and initialized.
	/// </summary>
	public bool IsAvailable { get; private set; }

	/// <summary>
	/// Gets the vendor name this provider handles.
	/// </summary>
	public string VendorName => "Intel";

	/// <summary>
	/// Initializes the Intel GPU memory monitoring.
	/// </summary>
	public bool Initialize(int deviceIndex)
	{
		// A second call returns the first result; a failed call leaves _isInitialized false, so
		// Initialize can be tried again.
		if (_isInitialized) return IsAvailable;

		try
		{
			// Use DXGI to find the Intel adapter
			using var factory = new Factory1();
			// deviceIndex is a DXGI adapter index here, unlike the NVML index used by the NVIDIA
			// provider.
			var adapters = factory.Adapters1;

			if (deviceIndex >= 0 && deviceIndex < adapters.Length)
			{
				// The kept adapter is owned by this provider until Dispose.
				_adapter = adapters[deviceIndex];
				_deviceDescription = _adapter.Description1.Description;

				// Verify it's an Intel adapter
				if (!_deviceDescription.Contains("Intel", StringComparison.OrdinalIgnoreCase))
				{
					// On the non-Intel path, adapters at other indices are not disposed here.
					DisposeAdapter();
					return false;
				}

				_isInitialized = true;
				IsAvailable = true;
				// Dispose other adapters in the array
				for (int i = 0; i < adapters.Length; i++)
				{
					if (i != deviceIndex)
						adapters[i]?.Dispose();
				}
				return true;
			}

			// An out-of-range index returns false without disposing any enumerated adapter.
			return false;
		}
		catch (Exception ex)
		{
			Log.Model.Debug(ex, "Intel GPU provider initialization failed");
			DisposeAdapter();
			return false;
		}
	}

	/// <summary>
	/// Gets memory information for the Intel GPU.
	/// Uses DXGI for total memory, WMI for usage and a DXGI video memory query as usage fallback.
	/// </summary>
	public GpuMemoryInfo? GetMemoryInfo()
	{
		if (!IsAvailable || _adapter is null) return null;

		try
		{
			// Description1 is re-read on every call, so the total follows the current driver
			// report.
			var desc = _adapter.Description1;

			// Intel integrated GPUs typically share system RAM
			// DXGI provides Dedicated (local VRAM) and Shared (System) separately.
			ulong totalMemory = (ulong)(long)desc.DedicatedVideoMemory;

			// If dedicated is 0, the GPU is using shared system memory
			if (totalMemory == 0)
			{
				// Falls back to shared system memory as the total when the adapter reports no
				// dedicated memory.
				totalMemory = (ulong)(long)desc.SharedSystemMemory;
			}

			ulong usedMemory = GetMemoryUsageFromWmi();

			// Zero means WMI gave nothing usable; genuine zero usage also takes this path.
			if (usedMemory == 0)
			{
				usedMemory = GetEstimatedMemoryUsage();
			}

			return new GpuMemoryInfo
			{
				TotalMemory = totalMemory,
				UsedMemory = usedMemory,
				FreeMemory = totalMemory > usedMemory ? totalMemory - usedMemory : 0
			};
		}
		catch (Exception ex)
		{
			Log.Model.Debug(ex, "Intel GPU memory info query failed");
			return null;
		}
	}

	/// <summary>
	/// Returns the first Intel counter instance with any value, preferring dedicated over shared
	/// usage; 0 on failure or no rows.
	/// </summary>
	private ulong GetMemoryUsageFromWmi()
	{
		try
		{
			// Try to get Intel GPU performance counters from WMI
			using var searcher = new System.Management.ManagementObjectSearcher(
				"SELECT * FROM Win32_PerfRawData_GPUPerformanceCounters_GPUAdapter WHERE Name LIKE '%Intel%'");
			using var collection = searcher.Get();

			foreach (var obj in collection.Cast<System.Management.ManagementObject>())
			{
				var dedicatedUsage = obj["DedicatedUsage"];
				if (dedicatedUsage != null)
				{
					return Convert.ToUInt64(dedicatedUsage);
				}

				var sharedUsage = obj["SharedUsage"];
				if (sharedUsage != null)
				{
					return Convert.ToUInt64(sharedUsage);
				}
			}
		}
		catch (Exception ex)
		{
			Log.Model.Debug(ex, "Intel WMI memory query failed");
		}
		return 0;
	}

	private ulong GetEstimatedMemoryUsage()
	{
		try
		{
			// Adapter3 may be unavailable on older systems, in which case 0 is returned.
			using var adapter3 = _adapter?.QueryInterfaceOrNull<Adapter3>();
			if (adapter3 is not null)
			{
				// Node 0, local segment only; shared-memory use on integrated parts is not
				// included.
				var memInfo = adapter3.QueryVideoMemoryInfo(0, MemorySegmentGroup.Local);
				return (ulong)memInfo.CurrentUsage;
			}

			return 0;
		}
		catch (Exception ex)
		{
			Log.Model.Debug(ex, "Intel video memory query failed");
			return 0;
		}
	}

	private void DisposeAdapter()
	{
		try
		{
			_adapter?.Dispose();
		}
		catch { }
		finally
		{
			_adapter = null;
		}
	}

	/// <summary>
	/// Safe to call repeatedly; after Dispose, GetMemoryInfo returns null.
	/// </summary>
	public void Dispose()
	{
		if (_disposed) return;
		DisposeAdapter();
		_isInitialized = false;
		IsAvailable = false;
		_disposed = true;
	}
}

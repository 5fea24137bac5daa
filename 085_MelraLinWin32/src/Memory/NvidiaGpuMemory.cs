/*
 * Reads the total, free and used memory of GPU 0 through the NVML native library and returns them
 * as a timestamped snapshot. GetGpuMemoryInfo initializes NVML, gets a device handle and then
 * queries memory. A different index, a nonzero result from either query, or an exception gives a
 * default snapshot.
 */
using System;
using System.Runtime.InteropServices;

namespace MelraLin.Win32.Memory;

public static class NvidiaGpuMemory
{
	public record struct MemorySnapshot(DateTime Now, ulong MemoryTotal, ulong MemoryFree, ulong MemoryUsed)
	{
		public DateTime Now { get; set; } = Now;
		public ulong MemoryTotal { get; set; } = MemoryTotal;
		public ulong MemoryFree { get; set; } = MemoryFree;
		public ulong MemoryUsed { get; set; } = MemoryUsed;

		public DateTime Timestamp { get; set; }
		public ulong TotalMemory { get; set; }
		public ulong UsedMemory { get; set; }
		public ulong FreeMemory { get; set; }
	}

	private const string NvmlDll = "nvml.dll";

	[DllImport($"{NvmlDll}", EntryPoint = "nvmlInit_v2")]
	private static extern int nvmlInit_v2();

	[DllImport($"{NvmlDll}", EntryPoint = "nvmlDeviceGetHandleByIndex_v2")]
	private static extern int nvmlDeviceGetHandleByIndex_v2(int index, ref nint device);

	[DllImport($"{NvmlDll}", EntryPoint = "nvmlDeviceGetMemoryInfo")]
	private static extern int nvmlDeviceGetMemoryInfo(nint device, ref NvmlMemory memory);

	/// <summary>
	/// The field order Total, Free, Used matches the layout the native memory query writes through
	/// the ref parameter.
	/// </summary>
	public struct NvmlMemory
	{
		public ulong Total;
		public ulong Free;
		public ulong Used;
	}

	public static MemorySnapshot GetGpuMemoryInfo(int gpuIndex = 0)
	{
		if (gpuIndex != 0) // Only supporting 0 for now
			return default;

		try
		{
			// Runs again on every call, before the device handle is requested.
			nvmlInit_v2();
			nint device = IntPtr.Zero;
			NvmlMemory memory = default;

			int result = nvmlDeviceGetHandleByIndex_v2(gpuIndex, ref device);
			if (result == 0) // NVML_SUCCESS = 0
			{
				result = nvmlDeviceGetMemoryInfo(device, ref memory);
				if (result == 0)
				{
					// NVML reports these counts in bytes.
					return new MemorySnapshot(DateTime.Now, memory.Total, memory.Free, memory.Used);
				}
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine($"Error getting GPU memory info: {ex.Message}");
		}

		// Callers see all-zero memory fields and a default DateTime here.
		return default;
	}
}

/*
 * Contract for a disposable, vendor-named source of GPU memory figures that is first initialized
 * for one device index.
 */
using MelraLin.MotionCatalyst.DomainModel;
using System;

namespace MelraLin.Video.Core.GPU;

public interface IGpuMemoryProvider : IDisposable
{
	bool IsAvailable { get; }
	string VendorName { get; }
	bool Initialize(int deviceIndex);
	GpuMemoryInfo? GetMemoryInfo();
}

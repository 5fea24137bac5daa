/*
 * Contract for objects that copy an effect texture back into a NativeImage. The three pool
 * counters default to zero, and ConfigurePoolCapacity does nothing unless an implementer overrides
 * it.
 */
using System;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using DeviceContext = SharpDX.Direct3D11.DeviceContext;

namespace MelraLin.Video.Filtering
{
	public interface IGpuCopyBack : IDisposable
	{
		ImageMediaType OutputMediaType { get; }

		ImageMediaType InputMediaType { get; }

		Ref<NativeImage> Copy(DeviceContext deviceContext, IEffectTexture effectTexture);

		int PoolInFlight => 0;
		int PoolTotalCreated => 0;
		int PoolMaxCapacity => 0;

		void ConfigurePoolCapacity(int capacity) { }
	}
}

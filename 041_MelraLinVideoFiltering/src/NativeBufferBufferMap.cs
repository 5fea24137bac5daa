/*
 * Presents a D3D11 buffer as a NativeBuffer. The constructor maps subresource 0 for reading and
 * records its pointer and byte size, and releasing the handle unmaps the buffer and disposes the
 * buffer reference.
 */
using MelraLin.MotionCatalyst.DomainModel;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using DeviceContext = SharpDX.Direct3D11.DeviceContext;
using DataBox = SharpDX.DataBox;

namespace MelraLin.Video.Filtering
{
	internal sealed class NativeBufferBufferMap : NativeBuffer
	{
		private readonly System.Threading.Lock _syncRoot = new();
		private readonly DeviceContext _deviceContext;
		private readonly Ref<SharpDX.Direct3D11.Buffer> _buffer;

		public NativeBufferBufferMap(DeviceContext deviceContext, Ref<SharpDX.Direct3D11.Buffer> buffer) : base(true)
		{
			_deviceContext = deviceContext;
			_buffer = buffer;
			// The buffer is mapped as soon as the object is constructed, so it must allow CPU
			// reads (for example a staging buffer). The mapping stays open until ReleaseHandle
			// runs.
			DataBox dataBox = _deviceContext.MapSubresource(_buffer.Value, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None);
			SetHandle(dataBox.DataPointer);
			Size = (ulong)_buffer.Value.Description.SizeInBytes;
		}

		/// <summary>
		/// Unmaps the buffer and releases the buffer reference the map held.
		/// </summary>
		protected override bool ReleaseHandle()
		{
			using (_syncRoot.EnterScope())
			{
				_deviceContext.UnmapSubresource(_buffer.Value, 0);
				_buffer.Dispose();
				return true;
			}
		}
	}
}

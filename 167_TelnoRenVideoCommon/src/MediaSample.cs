using System;
using System.Runtime.InteropServices;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Common
{
	/// <summary>
	/// A video frame held in a Buffer, with its format and media times. The buffer belongs to
	/// whoever handed it out (a pool reuses it); only a Clone owns its own copy of the data.
	/// </summary>
	public class MediaSample : Buffer, IVideoFrame
	{
		private GCHandle _ownedData;

		public MediaType MediaType { get; set; }

		public UInt32 BufferUsedSize { get; set; }

		public TimeSpan MediaTimeStart { get; set; }

		public TimeSpan MediaTimeEnd { get; set; }

		public ImageProcessingTransforms ProcessingTransforms { get; set; }

		/// <summary>
		/// True when the sample points at memory that holds data.
		/// </summary>
		/// <summary>
		/// Whether the frame holds usable data: as set by the collector that filled it, otherwise
		/// whether it has a buffer with data in it.
		/// </summary>
		public Boolean DataOk
		{
			get { return _dataOk ?? (BufferPtr != IntPtr.Zero && BufferUsedSize > 0); }
			set { _dataOk = value; }
		}

		private bool? _dataOk;

		/// <summary>
		/// Bytes from one row to the next; negative for a bottom-up (flipped) image, whose first
		/// row is the last one in the buffer.
		/// </summary>
		public Int32 Stride
		{
			get
			{
				if (MediaType == null) return 0;
				var stride = MediaType.Width * MediaType.PixelFormat.BitsPerPixel / 8;
				return MediaType.IsFlipped ? -stride : stride;
			}
		}

		/// <summary>
		/// Address of the first row of the image: the buffer start, or for a bottom-up image the
		/// start of the buffer's last row.
		/// </summary>
		public IntPtr Scan0
		{
			get
			{
				var stride = Stride;
				if (stride >= 0 || MediaType == null) return BufferPtr;
				return BufferPtr + (MediaType.Height - 1) * -stride;
			}
		}

		/// <summary>
		/// Copies the used part of the buffer into memory of the clone's own, so the clone stays
		/// valid when this sample's buffer is reused.
		/// </summary>
		public virtual IVideoFrame Clone()
		{
			var clone = (MediaSample)MemberwiseClone();
			clone._ownedData = default(GCHandle);
			clone.MediaType = MediaType == null ? null : MediaType.DeepCopy();
			if (BufferPtr != IntPtr.Zero && BufferUsedSize > 0)
			{
				var data = new byte[BufferUsedSize];
				Marshal.Copy(BufferPtr, data, 0, data.Length);
				clone._ownedData = GCHandle.Alloc(data, GCHandleType.Pinned);
				clone.BufferPtr = clone._ownedData.AddrOfPinnedObject();
				clone.BufferSize = BufferUsedSize;
			}
			return clone;
		}

		~MediaSample()
		{
			if (_ownedData.IsAllocated)
			{
				_ownedData.Free();
			}
		}
	}
}

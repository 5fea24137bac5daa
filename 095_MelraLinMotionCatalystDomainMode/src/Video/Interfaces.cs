/*
 * Describes video sample memory as native buffers paired with line sizes and names the video
 * source kinds. Each native buffer hands out its SafeBuffer handle and sub-buffers, reports its
 * size, and can be released explicitly or disposed.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Video;

using System;
using System.Runtime.InteropServices;

public interface ISampleBuffer
{
  INativeBuffer[] Buffers { get; }

  int[] LineSizes { get; }
}

public enum VideoSourceType
{
  Unknown,
  DirectShow,
  DV,
  ProsilicaGigE,
  PointGrey,
  File,
  IDSUEye,
  Ximea,
  Halcon,
  DebugCam,
  Spinnaker,
}

public interface ISizeObject<out TSize>
{
  TSize Size { get; }
}

/// <summary>
/// Native buffer.
/// </summary>
public interface INativeBuffer : IEquatable<INativeBuffer>, ISizeObject<ulong>, IDisposable
{
  SafeBuffer Handle { get; }

  SafeBuffer GetSubBuffer(IntPtr dataPtr);

  SafeBuffer GetSubBufferOffset(IntPtr dataPtr);

  void ReleaseBuffer();
}

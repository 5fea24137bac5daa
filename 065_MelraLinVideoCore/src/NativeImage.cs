/*
 * Models an image as one to four planes, each a NativeBuffer paired with a line size. The abstract
 * base builds equality, hashing, enumeration and typed spans only from Length, GetBuffer and
 * GetLineSize. NativeImage1 through NativeImage4 store their planes in fields, range-check the
 * plane index and own their buffers, disposing them once behind a flag.
 */
using MelraLin.MotionCatalyst.DomainModel;
using System;
using System.Collections;
using System.Reactive.Disposables;
using System.Collections.Generic;
using MelraLin.Utils.Types;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MelraLin.Video.Core;

/// <summary>
/// Enumerated as non-generic or as IEnumerable&lt;NativeBuffer&gt;, the image yields its buffers;
/// enumerated as IEnumerable&lt;int&gt;, it yields its line sizes.
/// </summary>
[DebuggerDisplay("{Size}")]
public abstract class NativeImage : IEquatable<NativeImage>, ICancelable, IEnumerable<NativeBuffer>, IEnumerable<int>
{
    public abstract ImageMediaType MediaType { get; }
    public abstract bool IsDisposed { get; }
    public abstract int Length { get; }
    public abstract NativeImageSize Size { get; }

    public abstract void Dispose();
    public abstract NativeBuffer GetBuffer(int index);
    public abstract int GetLineSize(int index);

    public NativeBuffer this[int index] => GetBuffer(index);

    /// <summary>
    /// Images are equal when plane counts match and, plane by plane, the buffers and line sizes are
    /// equal; MediaType and Size are not compared.
    /// </summary>
    public bool Equals(NativeImage? other)
    {
        if (other == null)
        {
            return false;
        }

        if (other.Length != Length)
        {
            return false;
        }

        for (var i = 0; i < Length; i++)
        {
            var b = other.GetBuffer(i);
            var a = GetBuffer(i);

            // Static object.Equals treats two null buffers as equal and otherwise uses the
            // buffer's own Equals.
            if (!Equals(b, a))
            {
                return false;
            }

            if (!other.GetLineSize(i).Equals(GetLineSize(i)))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Null and non-NativeImage objects are unequal; images go to the typed overload.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (obj is NativeImage other)
        {
            return Equals(other);
        }

        return false;
    }

    /// <summary>
    /// Lazily yields buffers in index order, calling GetBuffer only as the caller advances.
    /// </summary>
    public IEnumerable<NativeBuffer> GetBuffers()
    {
        for (int i = 0; i < Length; i++)
        {
            yield return GetBuffer(i);
        }
    }

    /// <summary>
    /// Example: line size 7680 bytes (1920 pixels × 4), height 1080 and T = int give 7680 × 1080 /
    /// 4 = 2,073,600 elements. The span points into native memory and is valid only while the
    /// buffer is alive.
    /// </summary>
    public unsafe Span<T> GetBufferSpan<T>(int i)
    {
        // The length uses the requested plane's line size and divides by the size of T, so the
        // count is in elements of T.
        return new Span<T>((void*)GetBuffer(i), GetLineSize(i) * Size.Size.Height / Marshal.SizeOf<T>());
    }

    public IEnumerator GetEnumerator()
    {
        return GetBuffers().GetEnumerator();
    }

    IEnumerator<NativeBuffer> IEnumerable<NativeBuffer>.GetEnumerator()
    {
        for (int i = 0; i < Length; i++)
        {
            yield return GetBuffer(i);
        }
    }

    /// <summary>
    /// Reached only when the image is typed as IEnumerable&lt;int&gt;; foreach on a NativeImage
    /// uses the buffer enumerator.
    /// </summary>
    IEnumerator<int> IEnumerable<int>.GetEnumerator()
    {
        for (int i = 0; i < Length; i++)
        {
            yield return GetLineSize(i);
        }
    }

    /// <summary>
    /// Only the buffers' hash codes are mixed, which stays consistent with Equals. Starting at 17,
    /// one buffer hashing to 5 gives 17 × 23 + 5 = 396; overflow wraps in the default unchecked
    /// context.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = 17;

        for (var i = 0; i < Length; i++)
        {
            // A null buffer makes the lifted sum null, so ?? resets hash to 0 and earlier planes
            // stop counting.
            hash = ((hash * 23) + GetBuffer(i)?.GetHashCode()) ?? 0;
        }

        return hash;
    }

    /// <summary>
    /// The conversion keeps only MediaType and Size, so the NativeImageDef holds no buffers or line
    /// sizes.
    /// </summary>
    public static implicit operator NativeImageDef(NativeImage image) => new(image.MediaType, image.Size);
}

/// <summary>
/// Single-plane image; the one line size applies to its buffer, and the image disposes that buffer.
/// </summary>
public class NativeImage1(ImageMediaType mediaType, NativeBuffer nativeBuffer, int lineSize, NativeImageSize size) : NativeImage
{
    private readonly int _lineSize = lineSize;
    private readonly NativeBuffer _nativeBuffer = nativeBuffer;

    private bool _isDisposed;
    public override ImageMediaType MediaType { get; } = mediaType;
    public override NativeImageSize Size { get; } = size;

    public override bool IsDisposed => _isDisposed;
    public override int Length => 1;

    /// <summary>
    /// The flag is set in finally, so even when the buffer's Dispose throws, later calls return at
    /// once without retrying.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _nativeBuffer.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public override NativeBuffer GetBuffer(int index)
    {
        if (index is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        return _nativeBuffer;
    }

    public override int GetLineSize(int index)
    {
        if (index is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        return _lineSize;
    }
}

/// <summary>
/// Two-plane image; plane 0 maps to the first buffer and line-size arguments, plane 1 to the
/// second.
/// </summary>
public sealed class NativeImage2(ImageMediaType mediaType, NativeBuffer nativeBuffer1, NativeBuffer nativeBuffer2, int lineSize1, int lineSize2, NativeImageSize size) : NativeImage
{
    private readonly int _lineSize1 = lineSize1;
    private readonly int _lineSize2 = lineSize2;
    private readonly NativeBuffer _nativeBuffer1 = nativeBuffer1;
    private readonly NativeBuffer _nativeBuffer2 = nativeBuffer2;

    private bool _isDisposed;

    public override bool IsDisposed => _isDisposed;
    public override int Length => 2;

    public override ImageMediaType MediaType { get; } = mediaType;
    public override NativeImageSize Size { get; } = size;

    /// <summary>
    /// Buffers are released in plane order; the flag set in finally makes later Dispose calls
    /// no-ops.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _nativeBuffer1.Dispose();
            _nativeBuffer2.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// After the range check only 0 and 1 remain, so any index other than 0 is plane 1.
    /// </summary>
    public override NativeBuffer GetBuffer(int index)
    {
        if (index is < 0 or >= 2)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        return index == 0 ? _nativeBuffer1 : _nativeBuffer2;
    }

    public override int GetLineSize(int index)
    {
        if (index is < 0 or >= 2)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        return index == 0 ? _lineSize1 : _lineSize2;
    }
}

/// <summary>
/// Three-plane image with the same ownership and disposal pattern as NativeImage2.
/// </summary>
public sealed class NativeImage3(ImageMediaType mediaType, NativeBuffer nativeBuffer1, NativeBuffer nativeBuffer2, NativeBuffer nativeBuffer3,
        int lineSize1, int lineSize2, int lineSize3, NativeImageSize size) : NativeImage
{
    private readonly int _lineSize1 = lineSize1;
    private readonly int _lineSize2 = lineSize2;
    private readonly int _lineSize3 = lineSize3;

    private readonly NativeBuffer _nativeBuffer1 = nativeBuffer1;
    private readonly NativeBuffer _nativeBuffer2 = nativeBuffer2;
    private readonly NativeBuffer _nativeBuffer3 = nativeBuffer3;
    private bool _isDisposed;

    public override bool IsDisposed => _isDisposed;
    public override int Length => 3;

    public override ImageMediaType MediaType { get; } = mediaType;
    public override NativeImageSize Size { get; } = size;

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _nativeBuffer1.Dispose();
            _nativeBuffer2.Dispose();
            _nativeBuffer3.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public override NativeBuffer GetBuffer(int index)
    {
        if (index is < 0 or >= 3)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        // The discard arm is reached only for index 2, since the check above rejects everything
        // outside 0..2.
        return index switch
        {
            0 => _nativeBuffer1,
            1 => _nativeBuffer2,
            _ => _nativeBuffer3
        };
    }

    public override int GetLineSize(int index)
    {
        if (index is < 0 or >= 3)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        return index switch
        {
            0 => _lineSize1,
            1 => _lineSize2,
            _ => _lineSize3
        };
    }
}

/// <summary>
/// Four-plane image; indices 0..3 map to the constructor's buffers and line sizes in argument
/// order.
/// </summary>
public sealed class NativeImage4(ImageMediaType mediaType, NativeBuffer nativeBuffer1, NativeBuffer nativeBuffer2, NativeBuffer nativeBuffer3, NativeBuffer nativeBuffer4,
        int lineSize1, int lineSize2, int lineSize3, int lineSize4, NativeImageSize size)
    : NativeImage
{
    private readonly int _lineSize1 = lineSize1;
    private readonly int _lineSize2 = lineSize2;
    private readonly int _lineSize3 = lineSize3;
    private readonly int _lineSize4 = lineSize4;

    private readonly NativeBuffer _nativeBuffer1 = nativeBuffer1;
    private readonly NativeBuffer _nativeBuffer2 = nativeBuffer2;
    private readonly NativeBuffer _nativeBuffer3 = nativeBuffer3;
    private readonly NativeBuffer _nativeBuffer4 = nativeBuffer4;
    private bool _isDisposed;
    public override bool IsDisposed => _isDisposed;
    public override int Length => 4;

    public override ImageMediaType MediaType { get; } = mediaType;
    public override NativeImageSize Size { get; } = size;

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _nativeBuffer1.Dispose();
            _nativeBuffer2.Dispose();
            _nativeBuffer3.Dispose();
            _nativeBuffer4.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public override NativeBuffer GetBuffer(int index)
    {
        if (index is < 0 or >= 4)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        return index switch
        {
            0 => _nativeBuffer1,
            1 => _nativeBuffer2,
            2 => _nativeBuffer3,
            _ => _nativeBuffer4
        };
    }

    /// <summary>
    /// Indices outside 0..3 throw before the switch, so its discard arm serves index 3 only.
    /// </summary>
    public override int GetLineSize(int index)
    {
        if (index is < 0 or >= 4)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        return index switch
        {
            0 => _lineSize1,
            1 => _lineSize2,
            2 => _lineSize3,
            _ => _lineSize4
        };
    }
}

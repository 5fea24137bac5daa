// Stand-in for Emgu.CV (OpenCV wrapper over the native cvextern library): a dense matrix over memory it owns or wraps.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;

namespace Emgu.CV
{
    public interface IInputArray
    {
    }

    public interface IOutputArray : IInputArray
    {
    }

    public interface IInputOutputArray : IOutputArray
    {
    }

    public class Mat : IInputOutputArray, IDisposable
    {
        private IntPtr _owned;
        private GCHandle _pinned;

        public Mat()
        {
        }

        public Mat(int rows, int cols, DepthType type, int channels)
        {
            Create(rows, cols, type, channels);
        }

        public Mat(Size size, DepthType type, int channels, IntPtr data, int step)
        {
            Rows = size.Height;
            Cols = size.Width;
            Depth = type;
            NumberOfChannels = channels;
            DataPointer = data;
            Step = step;
            SizeOfDimension = new[] { Rows, Cols };
        }

        internal Mat(Array managed, int rows, int cols, DepthType type, int channels)
        {
            _pinned = GCHandle.Alloc(managed, GCHandleType.Pinned);
            Rows = rows;
            Cols = cols;
            Depth = type;
            NumberOfChannels = channels;
            DataPointer = _pinned.AddrOfPinnedObject();
            Step = cols * ElementSize;
            SizeOfDimension = new[] { rows, cols };
        }

        public int Rows { get; private set; }
        public int Cols { get; private set; }
        public int Width => Cols;
        public int Height => Rows;
        public DepthType Depth { get; private set; }
        public int NumberOfChannels { get; private set; }
        public IntPtr DataPointer { get; private set; }
        public int Step { get; private set; }
        public bool IsEmpty => DataPointer == IntPtr.Zero || Total == 0;
        public Size Size => new Size(Cols, Rows);

        /// <summary>Element count (rows × columns, or the product of all dimensions for an n-dimensional blob).</summary>
        public long Total => SizeOfDimension.Length == 0 ? 0 : Product(SizeOfDimension);

        /// <summary>Bytes of one element (all channels).</summary>
        public int ElementSize => DepthSize(Depth) * Math.Max(NumberOfChannels, 1);

        public int[] SizeOfDimension { get; private set; } = Array.Empty<int>();

        public static int DepthSize(DepthType depth) => depth switch
        {
            DepthType.Cv8U or DepthType.Cv8S => 1,
            DepthType.Cv16U or DepthType.Cv16S or DepthType.Cv16F => 2,
            DepthType.Cv32S or DepthType.Cv32F => 4,
            DepthType.Cv64F => 8,
            _ => 0,
        };

        public void Create(int rows, int cols, DepthType type, int channels)
        {
            CreateDims(new[] { rows, cols }, type, channels);
        }

        internal void CreateDims(int[] dims, DepthType type, int channels)
        {
            // The old buffer is always freed, and a new one is allocated and zeroed, even when the
            // size and type already match. Any pointer into the old data stops being valid.
            // OpenCV's create keeps the existing buffer when shape and type are unchanged, and it
            // leaves new memory uninitialised.
            Release();
            Depth = type;
            NumberOfChannels = channels;
            SizeOfDimension = dims;
            Rows = dims.Length == 2 ? dims[0] : -1;
            Cols = dims.Length == 2 ? dims[1] : -1;
            long bytes = Product(dims) * ElementSize;
            _owned = Marshal.AllocHGlobal((IntPtr)Math.Max(bytes, 1));
            unsafe { new Span<byte>((void*)_owned, (int)bytes).Clear(); }
            DataPointer = _owned;
            Step = dims.Length == 2 ? dims[1] * ElementSize : 0;
        }

        private static long Product(int[] dims)
        {
            long total = 1;
            foreach (int d in dims) total *= d;
            return total;
        }

        public static Mat Eye(int rows, int cols, DepthType type, int channels)
        {
            var mat = new Mat(rows, cols, type, channels);
            for (int i = 0; i < Math.Min(rows, cols); i++) mat.Set(i, i, 0, 1.0);
            return mat;
        }

        internal unsafe double Get(int row, int col, int channel)
        {
            byte* p = (byte*)DataPointer + row * Step + col * ElementSize + channel * DepthSize(Depth);
            return Depth switch
            {
                DepthType.Cv8U => *p,
                DepthType.Cv8S => *(sbyte*)p,
                DepthType.Cv16U => *(ushort*)p,
                DepthType.Cv16S => *(short*)p,
                DepthType.Cv16F => (double)*(Half*)p,
                DepthType.Cv32S => *(int*)p,
                DepthType.Cv32F => *(float*)p,
                DepthType.Cv64F => *(double*)p,
                _ => throw new NotSupportedException(Depth.ToString()),
            };
        }

        internal unsafe void Set(int row, int col, int channel, double value)
        {
            byte* p = (byte*)DataPointer + row * Step + col * ElementSize + channel * DepthSize(Depth);
            switch (Depth)
            {
                case DepthType.Cv8U: *p = (byte)Math.Clamp(Math.Round(value), 0, 255); break;
                case DepthType.Cv8S: *(sbyte*)p = (sbyte)Math.Clamp(Math.Round(value), -128, 127); break;
                case DepthType.Cv16U: *(ushort*)p = (ushort)Math.Clamp(Math.Round(value), 0, 65535); break;
                case DepthType.Cv16S: *(short*)p = (short)Math.Clamp(Math.Round(value), -32768, 32767); break;
                case DepthType.Cv16F: *(Half*)p = (Half)value; break;
                case DepthType.Cv32S: *(int*)p = (int)Math.Round(value); break;
                case DepthType.Cv32F: *(float*)p = (float)value; break;
                case DepthType.Cv64F: *(double*)p = value; break;
                default: throw new NotSupportedException(Depth.ToString());
            }
        }

        internal unsafe void SetFlat(long index, double value)
        {
            byte* p = (byte*)DataPointer + index * DepthSize(Depth);
            switch (Depth)
            {
                case DepthType.Cv32F: *(float*)p = (float)value; break;
                case DepthType.Cv64F: *(double*)p = value; break;
                case DepthType.Cv16F: *(Half*)p = (Half)value; break;
                case DepthType.Cv8U: *p = (byte)Math.Clamp(Math.Round(value), 0, 255); break;
                default: throw new NotSupportedException(Depth.ToString());
            }
        }

        /// <summary>Copies the values of a blittable array (e.g. double[], float[], PointF[]) into the matrix, element after element.</summary>
        public unsafe void SetTo<T>(T[] data) where T : struct
        {
            int bytes = data.Length * Marshal.SizeOf<T>();
            long capacity = Total * ElementSize;
            if (bytes > capacity) throw new ArgumentException("The array is larger than the matrix.", nameof(data));
            var source = MemoryMarshal.AsBytes(data.AsSpan());
            source.CopyTo(new Span<byte>((void*)DataPointer, bytes));
        }

        /// <summary>Copies the values out into a blittable array (e.g. PointF[]).</summary>
        public unsafe void CopyTo<T>(T[] data) where T : struct
        {
            int bytes = Math.Min(data.Length * Marshal.SizeOf<T>(), (int)(Total * ElementSize));
            new ReadOnlySpan<byte>((void*)DataPointer, bytes).CopyTo(MemoryMarshal.AsBytes(data.AsSpan()));
        }

        public unsafe void CopyTo(IOutputArray destination)
        {
            if (destination is IManagedMatrix matrix)
            {
                matrix.CopyFrom(this);
                return;
            }
            if (destination is not Mat target) throw new ArgumentException("Only a Mat can be copied to.", nameof(destination));
            if (IsEmpty)
            {
                target.Release();
                return;
            }

            target.CreateDims((int[])SizeOfDimension.Clone(), Depth, NumberOfChannels);
            int rowBytes = Cols * ElementSize;
            for (int r = 0; r < Rows; r++)
            {
                System.Buffer.MemoryCopy((byte*)DataPointer + r * Step, (byte*)target.DataPointer + r * target.Step, rowBytes, rowBytes);
            }
        }

        /// <summary>The values as a managed array shaped rows × cols (× channels when more than one); null when empty.</summary>
        public Array GetData(bool jagged = true)
        {
            if (IsEmpty) return null;
            Type type = Depth switch
            {
                DepthType.Cv8U => typeof(byte),
                DepthType.Cv8S => typeof(sbyte),
                DepthType.Cv16U => typeof(ushort),
                DepthType.Cv16S => typeof(short),
                DepthType.Cv32S => typeof(int),
                DepthType.Cv32F => typeof(float),
                DepthType.Cv64F => typeof(double),
                _ => throw new NotSupportedException(Depth.ToString()),
            };
            Array result = NumberOfChannels == 1
                ? Array.CreateInstance(type, Rows, Cols)
                : Array.CreateInstance(type, Rows, Cols, NumberOfChannels);
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Cols; c++)
                    for (int ch = 0; ch < NumberOfChannels; ch++)
                    {
                        object value = Convert.ChangeType(Get(r, c, ch), type);
                        if (NumberOfChannels == 1) result.SetValue(value, r, c);
                        else result.SetValue(value, r, c, ch);
                    }
            return result;
        }

        /// <summary>The pixels as an image of another color and depth; a 3-channel matrix is read as Bgr, a 4-channel one as Bgra.</summary>
        public Image<TColor, TDepth> ToImage<TColor, TDepth>() where TColor : struct, IColor where TDepth : new()
        {
            var image = new Image<TColor, TDepth>(Cols, Rows);
            int targetChannels = image.NumberOfChannels;
            bool swap = NumberOfChannels >= 3 && targetChannels >= 3 && typeof(TColor) == typeof(Structure.Rgb);
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Cols; c++)
                    for (int ch = 0; ch < targetChannels; ch++)
                    {
                        // A colour matrix read into a one-channel image copies its channel 0
                        // (blue, in BGR order) as the gray value. A four-channel target read from
                        // a three-channel matrix repeats channel 2 in its last channel. Emgu
                        // converts through OpenCV's cvtColor instead, which gives a weighted gray
                        // and fills alpha with the depth's maximum.
                        int sourceChannel = NumberOfChannels == 1 ? 0 : swap && ch < 3 ? 2 - ch : Math.Min(ch, NumberOfChannels - 1);
                        image.Mat.Set(r, c, ch, Get(r, c, sourceChannel));
                    }
            return image;
        }

        /// <summary>Writes the matrix as an uncompressed 8-bit image file (PPM/PGM data, whatever the extension).</summary>
        public void Save(string fileName)
        {
            // Emgu's Save writes through imwrite, which picks PNG, JPEG and other formats from the
            // file extension. Here every file gets this header and raw samples. Values are clamped
            // and then truncated, so 12.7 is written as 12.
            using var stream = System.IO.File.Create(fileName);
            int channels = NumberOfChannels >= 3 ? 3 : 1;
            var header = System.Text.Encoding.ASCII.GetBytes($"{(channels == 3 ? "P6" : "P5")}\n{Cols} {Rows}\n255\n");
            stream.Write(header, 0, header.Length);
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Cols; c++)
                    for (int ch = channels - 1; ch >= 0; ch--)
                        stream.WriteByte((byte)Math.Clamp(Get(r, c, channels == 3 ? ch : 0), 0, 255));
        }

        private void Release()
        {
            if (_owned != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_owned);
                _owned = IntPtr.Zero;
            }
            if (_pinned.IsAllocated) _pinned.Free();
            DataPointer = IntPtr.Zero;
            SizeOfDimension = Array.Empty<int>();
            Rows = Cols = 0;
        }

        public void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        ~Mat()
        {
            Release();
        }
    }

    public class ScalarArray : IInputArray, IDisposable
    {
        public ScalarArray(Structure.MCvScalar scalar)
        {
            Scalar = scalar;
        }

        public Structure.MCvScalar Scalar { get; }

        /// <summary>
        /// There is no native memory behind this scalar, so disposing does nothing. Emgu's
        /// ScalarArray releases a native array here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

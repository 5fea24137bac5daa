// Stand-in for Emgu.CV (OpenCV wrapper over the native cvextern library): an image of a color type and a depth type over a Mat.
using System;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public interface IColor
    {
        int Dimension { get; }
        MCvScalar MCvScalar { get; }
    }

    public class Image<TColor, TDepth> : IInputOutputArray, IDisposable where TColor : struct, IColor where TDepth : new()
    {
        public Image(int width, int height)
        {
            Data = new TDepth[height, width, new TColor().Dimension];
            Mat = new Mat(Data, height, width, CvInvoke.GetDepthType(typeof(TDepth)), new TColor().Dimension);
        }

        /// <summary>The pixels, [row, column, channel]; shares its memory with <see cref="Mat"/>.</summary>
        public TDepth[,,] Data { get; }

        public Mat Mat { get; }
        /// <summary>
        /// Data here is always exactly width columns wide, so Width can read the array. Emgu pads
        /// the rows of a byte image to a multiple of four bytes, so there Data.GetLength(1) can be
        /// larger than Width.
        /// </summary>
        public int Width => Data.GetLength(1);
        public int Height => Data.GetLength(0);
        public int NumberOfChannels => Data.GetLength(2);

        public Image<TColor, TDepth> CopyBlank() => new Image<TColor, TDepth>(Width, Height);

        /// <summary>Subtracts the color from every pixel, channel by channel, into a new image.</summary>
        public Image<TColor, TDepth> Sub(TColor val)
        {
            var result = CopyBlank();
            MCvScalar scalar = val.MCvScalar;
            for (int r = 0; r < Height; r++)
                for (int c = 0; c < Width; c++)
                    for (int ch = 0; ch < NumberOfChannels; ch++)
                        result.Mat.Set(r, c, ch, Mat.Get(r, c, ch) - scalar[ch]);
            return result;
        }

        public void Dispose() => Mat.Dispose();
    }
}

namespace Emgu.CV.Structure
{
    public struct MCvScalar
    {
        public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        public double V0;
        public double V1;
        public double V2;
        public double V3;

        public double this[int index] => index switch { 0 => V0, 1 => V1, 2 => V2, 3 => V3, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
    }

    public struct MCvTermCriteria
    {
        public MCvTermCriteria(int maxIteration, double eps)
        {
            MaxIter = maxIteration;
            Epsilon = eps;
        }

        public int MaxIter;
        public double Epsilon;
    }

    public struct MCvPoint3D64f
    {
        public MCvPoint3D64f(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X;
        public double Y;
        public double Z;
    }

    public struct Rgb : IColor
    {
        public Rgb(double red, double green, double blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public double Red;
        public double Green;
        public double Blue;
        public int Dimension => 3;
        public MCvScalar MCvScalar => new MCvScalar(Red, Green, Blue);
    }

    public struct Bgr : IColor
    {
        public Bgr(double blue, double green, double red)
        {
            Blue = blue;
            Green = green;
            Red = red;
        }

        public double Blue;
        public double Green;
        public double Red;
        public int Dimension => 3;
        public MCvScalar MCvScalar => new MCvScalar(Blue, Green, Red);
    }

    public struct Gray : IColor
    {
        public Gray(double intensity)
        {
            Intensity = intensity;
        }

        public double Intensity;
        public int Dimension => 1;
        public MCvScalar MCvScalar => new MCvScalar(Intensity);
    }
}

namespace Emgu.CV.CvEnum
{
    public enum DepthType
    {
        Default = -1,
        Cv8U = 0,
        Cv8S = 1,
        Cv16U = 2,
        Cv16S = 3,
        Cv32S = 4,
        Cv32F = 5,
        Cv64F = 6,
        Cv16F = 7,
    }

    public enum Inter
    {
        Nearest = 0,
        Linear = 1,
        Cubic = 2,
        Area = 3,
        Lanczos4 = 4,
    }

    public enum Warp
    {
        Default = 0,
        FillOutliers = 8,
        InverseMap = 16,
    }

    public enum BorderType
    {
        Constant = 0,
        Replicate = 1,
        Reflect = 2,
        Wrap = 3,
        Default = 4,
        Isolated = 16,
    }

    [Flags]
    public enum CalibType
    {
        Default = 0,
        UseIntrinsicGuess = 1,
        FixAspectRatio = 2,
        FixPrincipalPoint = 4,
        ZeroTangentDist = 8,
        FixFocalLength = 16,
        RationalModel = 16384,
        UseQR = 1048576,
    }

    public enum SolvePnpMethod
    {
        Iterative = 0,
    }
}

// Stand-in for Emgu.CV (OpenCV wrapper over the native cvextern library): the array functions the callers use, written in C#.
using System;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        public static DepthType GetDepthType(Type type) =>
            type == typeof(byte) ? DepthType.Cv8U :
            type == typeof(sbyte) ? DepthType.Cv8S :
            type == typeof(ushort) ? DepthType.Cv16U :
            type == typeof(short) ? DepthType.Cv16S :
            type == typeof(int) ? DepthType.Cv32S :
            type == typeof(float) ? DepthType.Cv32F :
            type == typeof(double) ? DepthType.Cv64F :
            type == typeof(Half) ? DepthType.Cv16F :
            throw new ArgumentException($"No matrix depth for {type}.", nameof(type));

        /// <summary>
        /// Every function here accepts only a Mat or an Image&lt;,&gt; and throws ArgumentException
        /// for any other IInputArray, such as a UMat or a vector, which Emgu's functions accept.
        /// </summary>
        internal static Mat AsMat(IInputArray array) => array switch
        {
            Mat mat => mat,
            null => null,
            _ when array.GetType().IsGenericType && array.GetType().GetGenericTypeDefinition() == typeof(Image<,>) =>
                (Mat)array.GetType().GetProperty("Mat").GetValue(array),
            _ => throw new ArgumentException($"{array.GetType().Name} is not a matrix.", nameof(array)),
        };

        /// <summary>The 2×3 affine matrix (doubles) that maps the three source points onto the three destination points.</summary>
        public static Mat GetAffineTransform(IInputArray src, IOutputArray dst)
        {
            Mat s = AsMat(src), d = AsMat((IInputArray)dst);
            var a = new double[6, 6];
            var b = new double[6];
            for (int i = 0; i < 3; i++)
            {
                double x = s.Get(i, 0, 0), y = s.Get(i, 0, 1);
                a[2 * i, 0] = x; a[2 * i, 1] = y; a[2 * i, 2] = 1;
                a[2 * i + 1, 3] = x; a[2 * i + 1, 4] = y; a[2 * i + 1, 5] = 1;
                b[2 * i] = d.Get(i, 0, 0);
                b[2 * i + 1] = d.Get(i, 0, 1);
            }
            double[] m = Solve(a, b);
            var result = new Mat(2, 3, DepthType.Cv64F, 1);
            for (int i = 0; i < 6; i++) result.Set(i / 3, i % 3, 0, m[i]);
            return result;
        }

        private static double[] Solve(double[,] a, double[] b)
        {
            int n = b.Length;
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++) if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) pivot = r;
                if (Math.Abs(a[pivot, col]) < 1e-12) throw new ArgumentException("The points are collinear.");
                for (int c = 0; c < n; c++) (a[col, c], a[pivot, c]) = (a[pivot, c], a[col, c]);
                (b[col], b[pivot]) = (b[pivot], b[col]);
                for (int r = 0; r < n; r++)
                {
                    if (r == col) continue;
                    double f = a[r, col] / a[col, col];
                    for (int c = col; c < n; c++) a[r, c] -= f * a[col, c];
                    b[r] -= f * b[col];
                }
            }
            var x = new double[n];
            for (int i = 0; i < n; i++) x[i] = b[i] / a[i, i];
            return x;
        }

        /// <summary>Maps every destination pixel back through the inverse of the 2×3 matrix; pixels from outside the source take the border value.</summary>
        public static void WarpAffine(IInputArray src, IOutputArray dst, IInputArray mapMatrix, Size dsize,
            Inter interpMethod = Inter.Linear, Warp warpType = Warp.Default, BorderType borderMode = BorderType.Constant,
            MCvScalar borderValue = default)
        {
            // borderMode is ignored, so each pixel mapped from outside the source takes
            // borderValue, as with BorderType.Constant, whereas OpenCV also replicates or reflects
            // the border. Every method other than Nearest samples bilinearly.
            Mat s = AsMat(src), d = AsMat((IInputArray)dst), m = AsMat(mapMatrix);
            double a = m.Get(0, 0, 0), b = m.Get(0, 1, 0), c = m.Get(0, 2, 0);
            double e = m.Get(1, 0, 0), f = m.Get(1, 1, 0), g = m.Get(1, 2, 0);
            if (warpType != Warp.InverseMap)
            {
                double det = a * f - b * e;
                if (det == 0) throw new ArgumentException("The matrix cannot be inverted.", nameof(mapMatrix));
                double ia = f / det, ib = -b / det, ie = -e / det, @if = a / det;
                double ic = -(ia * c + ib * g), ig = -(ie * c + @if * g);
                (a, b, c, e, f, g) = (ia, ib, ic, ie, @if, ig);
            }

            d.Create(dsize.Height, dsize.Width, s.Depth, s.NumberOfChannels);
            for (int y = 0; y < dsize.Height; y++)
                for (int x = 0; x < dsize.Width; x++)
                {
                    double sx = a * x + b * y + c, sy = e * x + f * y + g;
                    for (int ch = 0; ch < s.NumberOfChannels; ch++)
                        d.Set(y, x, ch, Sample(s, sx, sy, ch, interpMethod, borderValue[Math.Min(ch, 3)]));
                }
        }

        /// <summary>
        /// Resizes src into dst (which may be src itself) to dsize, or by fx/fy when dsize is empty. Pixel centres map
        /// as in OpenCV and edge pixels repeat; Nearest picks the covering pixel, every other method interpolates linearly.
        /// </summary>
        public static void Resize(IInputArray src, IOutputArray dst, Size dsize, double fx = 0, double fy = 0, Inter interpolation = Inter.Linear)
        {
            Mat s = AsMat(src), d = AsMat((IInputArray)dst);
            if (dsize.IsEmpty) dsize = new Size((int)Math.Round(s.Cols * fx), (int)Math.Round(s.Rows * fy));
            Mat copy = null;
            if (ReferenceEquals(s, d))
            {
                copy = new Mat(s.Rows, s.Cols, s.Depth, s.NumberOfChannels);
                s.CopyTo(copy);
                s = copy;
            }
            try
            {
                double scaleX = (double)s.Cols / dsize.Width, scaleY = (double)s.Rows / dsize.Height;
                d.Create(dsize.Height, dsize.Width, s.Depth, s.NumberOfChannels);
                for (int y = 0; y < dsize.Height; y++)
                    for (int x = 0; x < dsize.Width; x++)
                    {
                        double sx, sy;
                        if (interpolation == Inter.Nearest)
                        {
                            sx = Math.Min(Math.Floor(x * scaleX), s.Cols - 1);
                            sy = Math.Min(Math.Floor(y * scaleY), s.Rows - 1);
                        }
                        else
                        {
                            sx = Math.Clamp((x + 0.5) * scaleX - 0.5, 0, s.Cols - 1);
                            sy = Math.Clamp((y + 0.5) * scaleY - 0.5, 0, s.Rows - 1);
                        }
                        for (int ch = 0; ch < s.NumberOfChannels; ch++)
                            // Coordinates stay inside the image, so a neighbour past the last pixel only ever gets weight 0.
                            d.Set(y, x, ch, Sample(s, sx, sy, ch, interpolation == Inter.Nearest ? Inter.Nearest : Inter.Linear, 0));
                    }
            }
            finally
            {
                copy?.Dispose();
            }
        }

        private static double Sample(Mat s, double x, double y, int ch, Inter inter, double border)
        {
            double Pixel(int px, int py) => px < 0 || py < 0 || px >= s.Cols || py >= s.Rows ? border : s.Get(py, px, ch);
            if (inter == Inter.Nearest) return Pixel((int)Math.Round(x), (int)Math.Round(y));
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            double fx = x - x0, fy = y - y0;
            return (Pixel(x0, y0) * (1 - fx) + Pixel(x0 + 1, y0) * fx) * (1 - fy)
                 + (Pixel(x0, y0 + 1) * (1 - fx) + Pixel(x0 + 1, y0 + 1) * fx) * fy;
        }

        /// <summary>dst = scale * src1 / src2, element by element; a scalar divisor divides each channel by its own value.</summary>
        public static void Divide(IInputArray src1, IInputArray src2, IOutputArray dst, double scale = 1.0, DepthType dtype = DepthType.Default)
        {
            Mat s = AsMat(src1), d = AsMat((IInputArray)dst);
            Mat divisor = src2 is ScalarArray ? null : AsMat(src2);
            // dst is recreated only when its row or column count differs from src1, so a dst of
            // the right size keeps its own depth and channel count and dtype is ignored; OpenCV
            // instead reallocates dst whenever its type differs.
            if (d.Rows != s.Rows || d.Cols != s.Cols) d.Create(s.Rows, s.Cols, dtype == DepthType.Default ? s.Depth : dtype, s.NumberOfChannels);
            for (int r = 0; r < s.Rows; r++)
                for (int c = 0; c < s.Cols; c++)
                    for (int ch = 0; ch < s.NumberOfChannels; ch++)
                    {
                        double q = divisor == null ? ((ScalarArray)src2).Scalar[ch] : divisor.Get(r, c, ch);
                        d.Set(r, c, ch, q == 0 ? 0 : scale * s.Get(r, c, ch) / q);
                    }
        }

        /// <summary>Rotation vector (3×1) to rotation matrix (3×3), or back.</summary>
        public static void Rodrigues(IInputArray src, IOutputArray dst, IOutputArray jacobian = null)
        {
            // jacobian is never written here, whereas OpenCV fills it with the derivatives of the
            // output when it is given.
            Mat s = AsMat(src), d = AsMat((IInputArray)dst);
            if (s.Rows * s.Cols * s.NumberOfChannels == 3)
            {
                double rx = Element(s, 0), ry = Element(s, 1), rz = Element(s, 2);
                double theta = Math.Sqrt(rx * rx + ry * ry + rz * rz);
                d.Create(3, 3, DepthType.Cv64F, 1);
                if (theta < 1e-12)
                {
                    for (int i = 0; i < 3; i++) d.Set(i, i, 0, 1);
                    return;
                }
                double kx = rx / theta, ky = ry / theta, kz = rz / theta, cos = Math.Cos(theta), sin = Math.Sin(theta), v = 1 - cos;
                double[] r =
                {
                    cos + kx * kx * v, kx * ky * v - kz * sin, kx * kz * v + ky * sin,
                    ky * kx * v + kz * sin, cos + ky * ky * v, ky * kz * v - kx * sin,
                    kz * kx * v - ky * sin, kz * ky * v + kx * sin, cos + kz * kz * v,
                };
                for (int i = 0; i < 9; i++) d.Set(i / 3, i % 3, 0, r[i]);
            }
            else
            {
                double trace = s.Get(0, 0, 0) + s.Get(1, 1, 0) + s.Get(2, 2, 0);
                double theta = Math.Acos(Math.Clamp((trace - 1) / 2, -1, 1));
                double x = s.Get(2, 1, 0) - s.Get(1, 2, 0), y = s.Get(0, 2, 0) - s.Get(2, 0, 0), z = s.Get(1, 0, 0) - s.Get(0, 1, 0);
                double n = Math.Sqrt(x * x + y * y + z * z);
                d.Create(3, 1, DepthType.Cv64F, 1);
                // For a rotation by π the differences x, y and z are all zero, so no vector is
                // written and d keeps whatever Create left in it; OpenCV recovers that axis from
                // the diagonal.
                if (n < 1e-12) return;
                d.Set(0, 0, 0, x / n * theta);
                d.Set(1, 0, 0, y / n * theta);
                d.Set(2, 0, 0, z / n * theta);
            }
        }

        private static double Element(Mat m, int i) => m.NumberOfChannels == 3 ? m.Get(0, 0, i) : m.Rows == 3 ? m.Get(i, 0, 0) : m.Get(0, i, 0);

        /// <summary>RQ decomposition M = R·Q by three Givens rotations (about x, y, z); returns their angles in degrees.</summary>
        public static MCvPoint3D64f RQDecomp3x3(IInputArray src, IOutputArray mtxR, IOutputArray mtxQ, IOutputArray qx = null, IOutputArray qy = null, IOutputArray qz = null)
        {
            Mat s = AsMat(src);
            var m = new double[3, 3];
            for (int i = 0; i < 9; i++) m[i / 3, i % 3] = s.Get(i / 3, i % 3, 0);

            double ax = Math.Atan2(m[2, 1], m[2, 2]);
            double[,] rx = { { 1, 0, 0 }, { 0, Math.Cos(ax), -Math.Sin(ax) }, { 0, Math.Sin(ax), Math.Cos(ax) } };
            double[,] r1 = Mul(m, rx);
            double ay = Math.Atan2(-r1[2, 0], r1[2, 2]);
            double[,] ry = { { Math.Cos(ay), 0, -Math.Sin(ay) }, { 0, 1, 0 }, { Math.Sin(ay), 0, Math.Cos(ay) } };
            double[,] r2 = Mul(r1, ry);
            double az = Math.Atan2(r2[1, 0], r2[1, 1]);
            double[,] rz = { { Math.Cos(az), -Math.Sin(az), 0 }, { Math.Sin(az), Math.Cos(az), 0 }, { 0, 0, 1 } };
            double[,] r = Mul(r2, rz);
            double[,] q = Mul(Mul(Transpose(rz), Transpose(ry)), Transpose(rx));

            // qx, qy and qz are never written here, whereas OpenCV fills them with the three
            // rotation matrices when they are given.
            Write(AsMat((IInputArray)mtxR), r);
            Write(AsMat((IInputArray)mtxQ), q);
            const double deg = 180.0 / Math.PI;
            return new MCvPoint3D64f(ax * deg, -ay * deg, az * deg);
        }

        private static double[,] Mul(double[,] a, double[,] b)
        {
            var c = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++) c[i, j] += a[i, k] * b[k, j];
            return c;
        }

        private static double[,] Transpose(double[,] a)
        {
            var t = new double[3, 3];
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) t[i, j] = a[j, i];
            return t;
        }

        private static void Write(Mat target, double[,] values)
        {
            if (target == null) return;
            target.Create(3, 3, DepthType.Cv64F, 1);
            for (int i = 0; i < 9; i++) target.Set(i / 3, i % 3, 0, values[i / 3, i % 3]);
        }

        /// <summary>Pose from 3D-2D point pairs: needs OpenCV's solver, which is not here; reports that no pose was found.</summary>
        public static bool SolvePnP(IInputArray objectPoints, IInputArray imagePoints, IInputArray cameraMatrix, IInputArray distortionCoeffs,
            IOutputArray rotationVector, IOutputArray translationVector, bool useExtrinsicGuess = false, SolvePnpMethod flags = SolvePnpMethod.Iterative) => false;
    }
}

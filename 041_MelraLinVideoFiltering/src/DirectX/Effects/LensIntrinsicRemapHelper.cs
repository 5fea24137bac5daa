/*
 * Builds per-pixel undistortion lookup textures from a pinhole camera matrix and five lens
 * distortion coefficients. SetParameters copies the values into two OpenCV matrices.
 * CreateMapTextures reads them back and computes, for every output pixel, where to sample the
 * distorted source. It uploads the X and Y coordinates as two immutable single-channel float
 * textures with views. The caller owns the returned MappingTextures and releases all four
 * resources through its Dispose.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using Emgu.CV;
using Emgu.CV.CvEnum;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.CV;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;


namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class LensIntrinsicRemapHelper
{
    private readonly Mat _cameraMatrix;
    private readonly Ref<Device> _deviceRef;
    private readonly Mat _distCoeffs;
    private bool _isDisposed;

    public LensIntrinsicRemapHelper(Ref<Device> deviceRef)
    {
        _deviceRef = deviceRef;
        _cameraMatrix = new Mat(3, 3, DepthType.Cv64F, 1);
        _distCoeffs = new Mat(1, 5, DepthType.Cv64F, 1);
    }

    /// <summary>
    /// The camera matrix is read back as a 3x3 with fx at [0,0], cx at [0,2], fy at [1,1] and cy at
    /// [1,2], and the coefficients are read as k1, k2, p1, p2, k3 in that order.
    /// </summary>
    public void SetParameters(double[] cameraMatrix, double[] distortionCoefficients)
    {
        _cameraMatrix.SetTo(cameraMatrix);
        _distCoeffs.SetTo(distortionCoefficients);
    }

    internal readonly record struct MappingTextures(
        Texture2D MapX,
        Texture2D MapY,
        ShaderResourceView MapXResource,
        ShaderResourceView MapYResource) : IDisposable
    {
        /// <summary>
        /// The null checks cover a default value, whose members are all null.
        /// </summary>
        public void Dispose()
        {
            MapX?.Dispose();
            MapY?.Dispose();
            MapXResource?.Dispose();
            MapYResource?.Dispose();
        }
    }

    /// <summary>
    /// Builds the undistortion lookup for a source of this size: for every output pixel, the source
    /// pixel position (one float texture for X, one for Y) under the pinhole camera matrix and the
    /// radial/tangential coefficients k1, k2, p1, p2, k3, keeping the same camera matrix for the output.
    /// </summary>
    public unsafe MappingTextures CreateMapTextures(System.Drawing.Size size)
    {
        // After Dispose the matrices are released, so creation is refused.
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        double fx = _cameraMatrix.GetValue(0, 0), cx = _cameraMatrix.GetValue(0, 2);
        double fy = _cameraMatrix.GetValue(1, 1), cy = _cameraMatrix.GetValue(1, 2);
        double k1 = _distCoeffs.GetValue(0, 0), k2 = _distCoeffs.GetValue(0, 1);
        double p1 = _distCoeffs.GetValue(0, 2), p2 = _distCoeffs.GetValue(0, 3);
        double k3 = _distCoeffs.GetValue(0, 4);

        var mapX = new float[size.Width * size.Height];
        var mapY = new float[size.Width * size.Height];
        for (var v = 0; v < size.Height; v++)
        {
            for (var u = 0; u < size.Width; u++)
            {
                // Worked example with fx = 1000, cx = 960, k1 = 0.1 and the other coefficients
                // zero, at u = 1960 on row v = cy: x = 1, y = 0, r2 = 1, radial = 1.1 and xd =
                // 1.1, so mapX = 1000 * 1.1 + 960 = 2060, meaning this output pixel samples the
                // source 100 pixels further out.
                var x = (u - cx) / fx;
                var y = (v - cy) / fy;
                var r2 = x * x + y * y;
                // The radial factor 1 + k1 r² + k2 r⁴ + k3 r⁶ is written in Horner form, and the
                // next two lines add the tangential p1/p2 terms.
                var radial = 1 + r2 * (k1 + r2 * (k2 + r2 * k3));
                var xd = x * radial + 2 * p1 * x * y + p2 * (r2 + 2 * x * x);
                var yd = y * radial + p1 * (r2 + 2 * y * y) + 2 * p2 * x * y;
                // The stored values are source pixel coordinates, not normalized ones, laid out
                // row-major with a stride of size.Width.
                mapX[v * size.Width + u] = (float)(fx * xd + cx);
                mapY[v * size.Width + u] = (float)(fy * yd + cy);
            }
        }

        // Immutable usage needs the data at creation, so each texture is created with its array as
        // initial data. With R32_Float a row is Width * 4 bytes, which is the pitch passed below.
        var description = new Texture2DDescription
        {
            Width = size.Width,
            Height = size.Height,
            MipLevels = 1,
            ArraySize = 1,
            Format = SharpDX.DXGI.Format.R32_Float,
            SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
            Usage = ResourceUsage.Immutable,
            BindFlags = BindFlags.ShaderResource,
            CpuAccessFlags = CpuAccessFlags.None,
            OptionFlags = ResourceOptionFlags.None,
        };

        Texture2D? textureX = null, textureY = null;
        ShaderResourceView? viewX = null;
        try
        {
            // The array is pinned only for the constructor call, because Direct3D copies the
            // initial data when it creates the texture.
            fixed (float* px = mapX)
            {
                textureX = new Texture2D(_deviceRef.Value, description, new DataRectangle((nint)px, size.Width * sizeof(float)));
            }
            fixed (float* py = mapY)
            {
                textureY = new Texture2D(_deviceRef.Value, description, new DataRectangle((nint)py, size.Width * sizeof(float)));
            }
            viewX = new ShaderResourceView(_deviceRef.Value, textureX);
            var viewY = new ShaderResourceView(_deviceRef.Value, textureY);
            return new MappingTextures(textureX, textureY, viewX, viewY);
        }
        catch
        {
            // Releases whatever was created before the failure, then rethrows.
            viewX?.Dispose();
            textureY?.Dispose();
            textureX?.Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _cameraMatrix.Dispose();
        _distCoeffs.Dispose();
        _deviceRef.Dispose();
        _isDisposed = true;
    }
}

using MelraLin.MotionCatalyst.DomainModel.Video;
using Emgu.CV;
using Emgu.CV.CvEnum;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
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
    /// The values are copied into fixed Mats, 3x3 and 1x5, of doubles. The arrays should hold 9
    /// values in row-major order and 5 coefficients.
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
        /// Each member is null-checked, so a default or partly built value can be disposed without
        /// throwing.
        /// </summary>
        public void Dispose()
        {
            MapX?.Dispose();
            MapY?.Dispose();
            MapXResource?.Dispose();
            MapYResource?.Dispose();
        }
    }
}

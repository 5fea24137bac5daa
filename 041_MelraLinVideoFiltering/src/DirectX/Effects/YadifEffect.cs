/*
 * YadifEffect fixes the skip-spatial-check flag at construction and hands it to the base effect's
 * parameter buffer.
 */
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// YADIF (Yet Another Deinterlacing Filter) effect.
/// </summary>
internal sealed class YadifEffect : YadifEffectBase
{
    /// <summary>
    /// Kept as 1 or 0 because it is copied into a uint shader field.
    /// </summary>
    private readonly uint _skipSpatialCheck;

    public YadifEffect(Ref<Device> device, IShaderCompiler shaderCompiler, bool skipSpatialCheck)
        : base(device, shaderCompiler)
    {
		_skipSpatialCheck = (uint)(skipSpatialCheck ? 1 : 0);
    }

    /// <inheritdoc />
    protected override uint SkipSpatialCheck => _skipSpatialCheck;
}

/*
 * Applies a separable Gaussian blur on the GPU as two shader passes: a vertical pass renders the
 * source into a temporary texture, then a horizontal pass renders that texture into the
 * destination. Both passes read one shared constant buffer holding the reciprocal texture size.
 * SetInputOutput refreshes that buffer, the pass bindings and the reported formats together under
 * a lock. It must run before the passes are drawn, because until then they have no textures bound.
 * Blur owns the constant buffer and both passes and releases them in Dispose.
 */
using System.Text;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;
using Vector2 = SharpDX.Vector2;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class Blur : IEffectSimple
{        
	/// <summary>
	/// Constant buffer layout read by both passes; its two Vector2 fields make 16 bytes, the unit
	/// in which Direct3D 11 sizes constant buffers.
	/// </summary>
	internal struct BlurParameters : IEquatable<BlurParameters>
	{
		public Vector2 PixelSize;		
        public readonly Vector2 Unused;
		
		public override readonly string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("BlurParameters");
			stringBuilder.Append(" { ");
			if (this.PrintMembers(stringBuilder))
			{
				stringBuilder.Append(' ');
			}

			stringBuilder.Append('}');
			return stringBuilder.ToString();
		}

		private readonly bool PrintMembers(StringBuilder builder)
		{
			builder.Append("PixelSize = ");
			builder.Append(this.PixelSize.ToString());
			builder.Append(", Unused = ");
			builder.Append(this.Unused.ToString());
			return true;
		}

		public static bool operator !=(BlurParameters left, BlurParameters right)
		{
			return !(left == right);
		}

		public static bool operator ==(BlurParameters left, BlurParameters right)
		{
			return left.Equals(right);
		}

		public override readonly int GetHashCode()
		{
			// Scales PixelSize's hash by a large negative multiplier before adding Unused's hash,
			// so swapping the two values usually yields a different hash.
			return (EqualityComparer<Vector2>.Default.GetHashCode(this.PixelSize) * -1521134295 + EqualityComparer<Vector2>.Default.GetHashCode(this.Unused));
		}

		public override readonly bool Equals(object obj)
		{
			return obj is BlurParameters equals && this.Equals(equals);
		}

		public readonly bool Equals(BlurParameters other)
		{
			return EqualityComparer<Vector2>.Default.Equals(this.PixelSize, other.PixelSize) && EqualityComparer<Vector2>.Default.Equals(this.Unused, other.Unused);
		}
	}    
	private const string ShaderResourceNameBlur = "DirectX.Effects.Blur.hlsl";
	
	
	private readonly ShaderConstantBuffer<BlurParameters> _blurParameters;

	private readonly BlurPass[] _passes;

	private readonly Lock _syncRoot;
	private ImageFormat _inputFormat;
	private bool _isDisposed;
	private ImageFormat _outputFormat;

	/// <summary>
	/// tapsX and tapsY are the kernel lengths of the horizontal and vertical pass; each must be odd
	/// and at least 3, or BlurPassShaderSource throws while the passes are built.
	/// </summary>
	public Blur(Ref<Device> device, IShaderCompiler shaderCompiler, int tapsX = 13, int tapsY = 13)
	{
		_syncRoot = new();
		if (device == default)
		{
			throw new ArgumentNullException(nameof(device));
		}

		this.Taps = (tapsX, tapsY);
		this._blurParameters = new ShaderConstantBuffer<BlurParameters>(device.Value, default);
		// Each pass takes its own shared reference to the device, so the reference handed in is
		// disposed once both passes exist; the constant buffer was already created from
		// device.Value above.
		using (device)
		{
			// Index 0 is the vertical pass and index 1 the horizontal one; SetInputOutput and the
			// draw order both rely on this order.
			this._passes =
			[				
				new BlurPass(device.Share(), this._blurParameters, ShaderResourceNameBlur, tapsY, shaderCompiler, pixelShaderFunctionName: "PS_BLUR_VERT"),
				new BlurPass(device.Share(), this._blurParameters, ShaderResourceNameBlur, tapsX, shaderCompiler, pixelShaderFunctionName: "PS_BLUR_HORIZ"),
			];
		}

		// Both formats start as 8-bit RGBA and are replaced on each SetInputOutput call.
		this._inputFormat = new(ImagePixelFormatEnum.RGBA_8_8_8_8, ColorRange.Full, ColorSpace.Unspecified);
		this._outputFormat = new(ImagePixelFormatEnum.RGBA_8_8_8_8, ColorRange.Full, ColorSpace.Unspecified);
	}

	public IEffectPass[] Passes
	{
		get
		{
			var passes = this._passes;
			return passes;
		}
	}

	public (int, int) Taps { get; }

	public void Dispose()
	{
		if (this._isDisposed)
		{
			return;
		}

		// _isDisposed is set in finally, so if a disposal throws, a second Dispose call does not
		// retry it.
		try
		{
			this._blurParameters.Dispose();			

			foreach (var pass in this._passes)
			{
				pass.Dispose();
			}

		}
		finally
		{
			this._isDisposed = true;
		}
	}

	/// <summary>
	/// Blurring keeps the image dimensions, so the output size is the input size.
	/// </summary>
	public Size GetOutputSize(Size inputSize)
	{
		return inputSize;
	}

	public ImageFormat InputFormat
	{
		get { return _inputFormat; }
	}

	public ImageFormat OutputFormat
	{
		get { return _outputFormat; }
	}

	public void SetInputOutput(
		IEffectTexture? srcTexture,
		IEffectTexture? tempTexture,
		IEffectTexture dstTexture)
	{
		ArgumentNullException.ThrowIfNull(srcTexture);
		ArgumentNullException.ThrowIfNull(tempTexture);
		ArgumentNullException.ThrowIfNull(dstTexture);
		using (this._syncRoot.EnterScope())
		{
			// Both passes are sized from the source, so the temporary and destination textures are
			// drawn at the source's dimensions.
			var size = new Size(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
			// Only R16G16B16A16_Float maps to RGBA_F16; every other source format is reported as
			// 8-bit RGBA.
			var isRgbaF16 = srcTexture.Texture.Description.Format == Format.R16G16B16A16_Float;
			var fmt = isRgbaF16 ? ImagePixelFormatEnum.RGBA_F16 : ImagePixelFormatEnum.RGBA_8_8_8_8;
			this._inputFormat = new ImageFormat(fmt, ColorRange.Full, ColorSpace.Unspecified);
			this._outputFormat = new ImageFormat(fmt, ColorRange.Full, ColorSpace.Unspecified);
			// Chains the passes: source to temp vertically, then temp to destination horizontally.
			this._passes[0].SetInputOutput(size, srcTexture, tempTexture);
			this._passes[1].SetInputOutput(size, tempTexture, dstTexture);
			this.Output = dstTexture;
			// PixelSize is one texel in UV units; a 1920x1080 source gives (1/1920, 1/1080), about
			// (0.00052, 0.00093).
			this._blurParameters.Value = new()
			{
				PixelSize = 1f / new Vector2(size.Width, size.Height)				
			};
		}
	}

	public IEffectTexture Output { get; private set; } = null!;
}

/*
 * Defines a full-screen pixel-shader effect that reads no input texture and renders into a
 * caller-supplied target, driven only by a constant buffer of four floats. The constructor creates
 * that buffer and hands the same instance to both the vertex and pixel stages. Until SetOutput
 * runs, RenderTargets and VertexSystem are null. SetOutput builds the vertex system at the target
 * size, binds the render target, derives the pixel format from the target texture and publishes
 * the target as Output. Parameters is public, so its value can be changed from outside between
 * calls.
 */
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace MelraLin.Video.Filtering.DirectX.Effects;
public sealed class ShaderToyEffect : EffectSinglePassDxShader
{
   // 0:Time 1:ResX 2:ResY 3:Aspect
   [StructLayout(LayoutKind.Sequential)]
   public struct ShaderToyParameters : IEquatable<ShaderToyParameters>
   {
      /// <summary>
      /// Sequential layout keeps the fields in the declared order, as indexed in the comment above.
      /// Four floats make exactly 16 bytes, the unit in which Direct3D 11 constant buffers are
      /// sized.
      /// </summary>
      public float Time, ResX, ResY, Aspect;

      public override readonly string ToString()
      {
         // Builds text shaped like a record's ToString, e.g. "ShaderToyParameters { Time = 1, ResX
         // = 2, ResY = 3, Aspect = 4 }". PrintMembers always returns true, so the space before the
         // closing brace is always written.
         StringBuilder builder = new();
         builder.Append(nameof(ShaderToyParameters));
         builder.Append(" { ");
         if (PrintMembers(builder))
         {
            builder.Append(' ');
         }
         builder.Append('}');
         return builder.ToString();
      }

      private readonly bool PrintMembers(StringBuilder builder)
      {
         builder.Append("Time = ");
         builder.Append(Time);
         builder.Append(", ResX = ");
         builder.Append(ResX);
         builder.Append(", ResY = ");
         builder.Append(ResY);
         builder.Append(", Aspect = ");
         builder.Append(Aspect);
         return true;
      }
      public static bool operator !=(ShaderToyParameters left, ShaderToyParameters right) => !(left == right);
      public static bool operator ==(ShaderToyParameters left, ShaderToyParameters right) => left.Equals(right);

      //
      // Summary:
      //     Returns the hash code for this instance.
      //
      // Returns:
      //     A 32-bit signed integer that is the hash code for this instance.
      public override readonly int GetHashCode()
      {
         // Folds the four field hashes with a fixed multiplier, so swapping two field values gives
         // a different hash. Overflow wraps silently in the default unchecked context.
         int hashCode = (((Time.GetHashCode() * -1521134295) + ResX.GetHashCode()) * -1521134295 + ResY.GetHashCode()) * -1521134295 + Aspect.GetHashCode();
         return hashCode;
      }
      //
      // Summary:
      //     Determines whether the specified System.Object is equal to this instance.
      //
      // Parameters:
      //   obj:
      //     The System.Object to compare with this instance.
      //
      // Returns:
      //     true if the specified System.Object is equal to this instance; otherwise, false.
      public override readonly bool Equals(object obj)
      {
         return obj is ShaderToyParameters value && Equals(value);
      }
      //
      // Summary:
      //     Determines whether the specified parameters are equal to this instance.
      //
      // Parameters:
      //   other:
      //     The value to compare with this instance.
      //
      // Returns:
      //     true if the specified parameters are equal to this instance; otherwise, false.
      public readonly bool Equals(ShaderToyParameters other)
      {
         // Uses float.Equals rather than ==, so two NaN fields compare equal here.
         return Time.Equals(other.Time) && ResX.Equals(other.ResX) && ResY.Equals(other.ResY) && Aspect.Equals(other.Aspect);
      }
   }


   /// <summary>
   /// Held by SetOutput so that concurrent calls don't interleave the vertex-system swap with the
   /// render-target and format updates.
   /// </summary>
   private readonly Lock _syncRoot = new();
   private bool _isDisposed;
   private ImageFormat _inputFormat;
   private ImageFormat _outputFormat;
   private RenderTargetView[] _renderTargets;
   private VertexSystemFullScreenPosUv _vertexSystem;

   /// <summary>
   /// The caller supplies the pixel shader. The vertex shader comes from the embedded resource with
   /// entry point VS, compiled with the 5.0 profiles passed alongside.
   /// </summary>
   public ShaderToyEffect(Ref<Device> device, IShaderSource pixelShaderSource, IShaderCompiler shaderCompiler) : base(device, shaderCompiler, pixelShaderSource, new VertexShaderSourceEmbeddedResource("DirectX.Effects._VS.hlsl", "VS"), null, "vs_5_0", "ps_5_0", "cs_5_0")
   {
      ArgumentNullException.ThrowIfNull(shaderCompiler);
      // Starts with all four values at zero.
      Parameters = new ShaderConstantBuffer<ShaderToyParameters>(device.Value, new ShaderToyParameters());

      // Both stages get the same buffer instance, so one value change is seen by both shaders.
      PixelShaderConstantBuffers = [Parameters];
      VertexShaderConstantBuffers = [Parameters];

      // Initial format is 8-bit RGBA, full range, BT.709, kept until SetOutput derives one from
      // the target texture.
      _inputFormat = new ImageFormat(
         ImagePixelFormatEnum.R8G8B8A8,
         MotionCatalyst.DomainModel.Video.ColorRange.Full,
         MotionCatalyst.DomainModel.Video.ColorSpace.BT709);
      _outputFormat = _inputFormat;
   }

   public ShaderConstantBuffer<ShaderToyParameters> Parameters { get; }

   public override IShaderBuffer[] PixelShaderConstantBuffers { get; }

   public override ShaderResourceView[] PixelShaderResources => null;

   public override RenderTargetView[] RenderTargets => _renderTargets;

   /// <summary>
   /// No sampler is exposed and the setter discards assignments, since the effect samples no
   /// texture.
   /// </summary>
   public override SamplerState SamplerState
   {
      get => null;
      protected set { }
   }

   public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

   public override ShaderResourceView[] VertexShaderResources => null;

   public override IVertexSystem VertexSystem => _vertexSystem;

   public override ImageFormat InputFormat => _inputFormat;

   public override ImageFormat OutputFormat => _outputFormat;

   /// <summary>
   /// _isDisposed makes repeat calls do nothing. base.Dispose runs in finally, so base resources
   /// are released even if disposing the vertex system or the buffer throws.
   /// </summary>
   public override void Dispose()
   {
      if (_isDisposed)
      {
         return;
      }
      try
      {
         _vertexSystem?.Dispose();
         Parameters.Dispose();
      }
      finally
      {
         base.Dispose();
         _isDisposed = true;
      }
   }

   public void SetOutput(IEffectTexture dstTexture)
   {
      ArgumentNullException.ThrowIfNull(dstTexture, nameof(dstTexture));

      using Lock.Scope __ = _syncRoot.EnterScope();

      // The vertex system is built on the first call and rebuilt only when the target size
      // changes. The old one is disposed before it is replaced.
      if (_vertexSystem == null || _vertexSystem.Size != dstTexture.Size)
      {
         _vertexSystem?.Dispose();
         _vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, dstTexture.Size);
      }

      _renderTargets = [dstTexture.RenderTarget];
      // Only a 16-bit float target maps to R16G16B16A16Float. Any other DXGI format is reported as
      // R8G8B8A8.
      ImagePixelFormatEnum pixelFormat = dstTexture.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float ? ImagePixelFormatEnum.R16G16B16A16Float : ImagePixelFormatEnum.R8G8B8A8;

      // Input is irrelevant
      _inputFormat = new ImageFormat(
         pixelFormat,
         MotionCatalyst.DomainModel.Video.ColorRange.Full,
         MotionCatalyst.DomainModel.Video.ColorSpace.BT709);

      // Both formats are full range BT.709 whatever the target's contents.
      _outputFormat = new ImageFormat(
         pixelFormat,
         MotionCatalyst.DomainModel.Video.ColorRange.Full,
         MotionCatalyst.DomainModel.Video.ColorSpace.BT709);

      // Update connections
      Output = dstTexture;
   }
}

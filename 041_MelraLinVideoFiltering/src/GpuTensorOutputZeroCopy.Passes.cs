using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.Convert.Output;
using System;
using System.Collections.Generic;

namespace MelraLin.Video.Filtering
{
	public sealed partial class GpuTensorOutputZeroCopy
	{
		/// <summary>
		/// Builds the passes that write the batch into the D3D11 texture aliasing the D3D12 output
		/// buffer, MaxTexturesPerPass frames per pass (a batch of 40 gives passes of 16, 16 and 8
		/// at offsets 0, 16 and 32). The layout is the CHW float tensor the native D3D12 path
		/// writes too.
		/// </summary>
		private void CreateTexturePasses(VideoNormalizationFilter normalizationFilter)
		{
			_texturePasses = [];
			for (var offset = 0; offset < BatchSize; offset += MaxTexturesPerPass)
			{
				var passBatchSize = (uint)Math.Min(MaxTexturesPerPass, BatchSize - offset);
				var passDevice = _deviceWithPools.ShareDevice();
				BgraToTensorTexturePass pass;
				try
				{
					pass = new BgraToTensorTexturePass(passDevice, _shaderCompiler, passBatchSize, (uint)offset,
						_textureWidth, _textureHeight, ImagePixelFormatEnum.CHWTensorF32);
				}
				catch
				{
					passDevice.Dispose();
					throw;
				}

				_texturePasses.Add(pass);
				pass.SetOutputTexture(_wrappedD3D11Texture!);
			}

			UpdateTexturePassParameters(normalizationFilter);
		}

		/// <summary>
		/// Builds the compute passes that write the batch into the shared buffer through its typed
		/// R32_Float view, split like the texture passes.
		/// </summary>
		private void CreateCudaComputePasses(uint batchSize, VideoNormalizationFilter normalizationFilter)
		{
			_cudaComputePasses = [];
			for (uint offset = 0; offset < batchSize; offset += MaxTexturesPerPass)
			{
				var passBatchSize = Math.Min(MaxTexturesPerPass, batchSize - offset);
				var passDevice = _deviceWithPools.ShareDevice();
				BgraToTensorComputePass pass;
				try
				{
					pass = new BgraToTensorComputePass(passDevice, _shaderCompiler, passBatchSize, offset,
						_cudaSharedBufferUav!, ImagePixelFormatEnum.CHWTensorF32, useTypedBuffer: true);
				}
				catch
				{
					passDevice.Dispose();
					throw;
				}

				_cudaComputePasses.Add(pass);
			}

			UpdateCudaComputePassParameters(normalizationFilter);
		}
	}
}

namespace MelraLin.Video.ML.Preprocessing;

public sealed partial class PreprocessorZeroCopyCuda
{
	private bool _isDisposed;

	/// <summary>
	/// Releases the CUDA interop (and its mapping of the shared buffer) before the tensor output that owns the buffer,
	/// then the effect chains, this preprocessor's device share and the NVIDIA adapter. A second call does nothing.
	/// </summary>
	public void Dispose()
	{
		if (_isDisposed)
		{
			return;
		}

		_isDisposed = true;
		_cudaInterop?.Dispose();
		_cudaInterop = null;
		_cachedCudaMemInfo?.Dispose();
		_cachedCudaMemInfo = null;
		foreach (var effectChain in _effectChains)
		{
			effectChain?.Dispose();
		}

		_tensorOutput.Dispose();
		_deviceWithPools.Dispose();
		_nvAdapter?.Dispose();
	}
}

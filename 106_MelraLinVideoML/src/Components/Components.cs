/*
 * Holds the expected version folder names for CUDA, cuDNN and TensorRT and the three component
 * definitions that ComponentsLoader loads. VerifyComponentVersions only reports whether each
 * version folder exists under the components directory and never throws. CUDA and cuDNN list the
 * DLLs to preload from their bin folders. TensorRT lists none, so loading it only exposes its lib
 * folder.
 */
using TelnoRen.Installation.Info;
using MotionCatalyst.Logging;
using Vanara.PInvoke;

namespace MelraLin.Video.ML.Components;

/// <summary>
/// TensorRT libs are built by NVidia CUDA Compiler
/// https://developer.download.nvidia.com/compute/cuda/12.8.0/local_installers/cuda_12.8.0_571.96_windows.exe
/// </summary>
public static class Components
{
    // This version MUST match the cuda version that was used to compile the binaries!
    public const string CudaVersion = "NVIDIA_CUDA_12.8";
    public const string CudnnVersion = "NVIDIA_CUDNN_9.8";
    public const string TensorRTVersion = "NVIDIA_TENSORRT_10.9.0.34";

    /// <summary>
    /// Called from the ComponentsLoader constructor. Any exception is logged as a warning, so a bad
    /// directory cannot stop startup.
    /// </summary>
    public static void VerifyComponentVersions(DirectoryInfo componentsDir)
    {
        try
        {
            // When the components directory is missing, it warns and returns without checking the
            // individual version folders.
            if (!componentsDir.Exists)
            {
                Log.Video.Warn($"Components directory does not exist: {componentsDir.FullName}");
                return;
            }

            // Check if the expected version directories exist
            bool cudaExists = Directory.Exists(Path.Combine(componentsDir.FullName, CudaVersion));
            bool cudnnExists = Directory.Exists(Path.Combine(componentsDir.FullName, CudnnVersion));
            bool tensorRtExists = Directory.Exists(Path.Combine(componentsDir.FullName, TensorRTVersion));

            Log.Video.Info(
                $"Component installation status - CUDA {CudaVersion}: {(cudaExists ? "found" : "not found")}, " +
                $"CUDNN {CudnnVersion}: {(cudnnExists ? "found" : "not found")}, " +
                $"TensorRT {TensorRTVersion}: {(tensorRtExists ? "found" : "not found")}"
            );
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Failed to verify component versions");
        }
    }


    /// <summary>
    /// The DLLs are loaded in array order, runtime before BLAS. The loader also sets
    /// CUDA_MODULE_LOADING to LAZY in the process environment.
    /// </summary>
    public static readonly ComponentDef CUDA = new(
        "CUDA",
        CudaVersion,
        "bin",
        new[]
        {
            "cudart64_12.dll",
            "cublas64_12.dll"
        },
        new Dictionary<string, string> { { "CUDA_MODULE_LOADING", "LAZY" } }
    );
    public static readonly ComponentDef CUDNN = new(
        "CUDNN",
        CudnnVersion,
        "bin",
        [
            "cudnn64_9.dll"
        ]
    );

    /// <summary>
    /// With no FilesToLoad or environment variables, loading this definition only adds the lib
    /// folder to PATH and the DLL search directories.
    /// </summary>
    public static readonly ComponentDef TensorRT = new(
        "TensorRT",
        TensorRTVersion,
        "lib");
}

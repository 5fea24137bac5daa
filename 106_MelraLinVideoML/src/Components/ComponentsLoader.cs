/*
 * Makes native component folders usable by the process. LoadComponent picks the folder from the
 * MC_COMPONENTS environment variable when that path exists, and otherwise from the application
 * components directory. It then appends the folder to PATH, sets the definition's environment
 * variables, registers the folder as a DLL directory and preloads the listed files in order. Each
 * definition's DLL-directory handle is stored once in a concurrent dictionary keyed by the record.
 * Its array and dictionary members compare by reference, so the shared static definitions from
 * Components are the keys that match. Dispose releases every stored handle.
 */
using System.Collections.Concurrent;
using TelnoRen.Installation.Info;
using MotionCatalyst.Logging;
using MelraLin.Win32;
using MelraLin.Win32.Interop.Win32;
using MelraLin.Win32.SystemEnvironment;
using TelnoRen.Utilities.Ref;
using Kernel32 = MelraLin.Win32.Interop.Win32.Kernel32;

namespace MelraLin.Video.ML.Components;

public sealed class ComponentsLoader : IDisposable
{
    /// <summary>
    /// Owns the handle returned when a folder is added to the DLL search directories. Disposing it
    /// releases that registration.
    /// </summary>
    public sealed class LoadedComponent : IDisposable
    {
        private IDisposable _dllDirAdd;

        public LoadedComponent(IDisposable dllDirAdd)
        {
            _dllDirAdd = dllDirAdd;
        }
        public void Dispose()
        {
            _dllDirAdd.Dispose();
        }
    }

    private readonly IApplicationPaths _applicationPaths;
    private readonly ConcurrentDictionary<ComponentDef, Ref<LoadedComponent>> _libs = [];

    public ComponentsLoader(IApplicationPaths applicationPaths)
    {
        _applicationPaths = applicationPaths;

        // Log configured versions for debugging
        Log.Video.Info($"Configured CUDA version: {Components.CudaVersion}");
        Log.Video.Info($"Configured CUDNN version: {Components.CudnnVersion}");
        Log.Video.Info($"Configured TensorRT version: {Components.TensorRTVersion}");

        // Verify that version folders exist
        Components.VerifyComponentVersions(applicationPaths.ComponentsDir);
    }

    /// <summary>
    /// Check if a component is available without throwing an exception
    /// </summary>
    public bool IsComponentAvailable(ComponentDef componentDef)
    {
        // Only looks under the application components directory and ignores MC_COMPONENTS, so it
        // can return false where LoadComponent would succeed. Errors are turned into false.
        try
        {
            var componentPath = Path.Combine(_applicationPaths.ComponentsDir.FullName, componentDef.Folder, componentDef.SubFolder);
            
            if (!Directory.Exists(componentPath))
            {
                Log.Video.Debug($"Component {componentDef.Name} not found at path: {componentPath}");
                return false;
            }

            // Check if all required files exist
            if (componentDef.FilesToLoad != null)
            {
                foreach (var file in componentDef.FilesToLoad)
                {
                    var filePath = Path.Combine(componentPath, file);
                    if (!File.Exists(filePath))
                    {
                        Log.Video.Debug($"Component {componentDef.Name} file not found: {filePath}");
                        return false;
                    }
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, $"Error checking component availability: {componentDef.Name}");
            return false;
        }
    }

    public void LoadComponent(ComponentDef componentDef)
    {
        string componentPath;
        
        // Check for MC_COMPONENTS environment variable first
        var envComponentsPath = Environment.GetEnvironmentVariable("MC_COMPONENTS");
        // The override is used only if the full component path exists beneath it. For example,
        // MC_COMPONENTS=D:\comp is used only when D:\comp\NVIDIA_CUDA_12.8\bin exists.
        if (!string.IsNullOrEmpty(envComponentsPath) && Directory.Exists(Path.Combine(envComponentsPath, componentDef.Folder, componentDef.SubFolder)))
        {
            componentPath = Path.Combine(envComponentsPath, componentDef.Folder, componentDef.SubFolder);
        }
        else
        {
            componentPath = Path.Combine(_applicationPaths.ComponentsDir.FullName, componentDef.Folder, componentDef.SubFolder);
        }
        
        // Path.Exists accepts a file or a directory. Only a path that is missing in both places
        // fails here.
        if (!Path.Exists(componentPath))
        {
            throw new FileNotFoundException(
                $"Unable to find component {componentDef.Name} path: {componentPath}\n" +
                $"Please follow install guide at https://support.example/hc/en-us/articles/how-to-install-motion-capture-components");
        }
        // This step and the environment variables below run on every call, even for a definition
        // that is already loaded.
        EnvironmentVariableHelper.AddToEnvironmentPathListVariable("PATH", componentPath);

        // Set up the environmental vars
        if (componentDef.EnvironmentVariables != null)
        {
            // These are set before any DLL below is loaded, so values such as CUDA_MODULE_LOADING
            // are in place when the library first starts.
            foreach (var (envKey, envVal) in componentDef.EnvironmentVariables)
            {
                Environment.SetEnvironmentVariable(envKey, envVal);
            }
        }

        // The add factory runs only when the definition has no entry. On a repeat call the update
        // delegate returns the existing entry, so registration and preloading are not repeated.
        _libs.AddOrUpdate(
            componentDef,
            _ =>
            {
                var dllDirSafeHandle = Kernel32.AddDllDirectoriesSafe([componentPath]);
                
                // Load specific files in a particular order instead of alphabetical order
                // Otherwise, you can get runtime errors like TensorRT tries to load cuda dlls
                if (componentDef.FilesToLoad != null)
                {
                    // If a file fails to load, the exception leaves the factory, no entry is
                    // stored, and a later call tries again.
                    foreach (var fileToLoad in componentDef.FilesToLoad)
                    {
                        NativeLibLoader.LoadSpecificFile(new FileInfo(Path.Combine(componentPath, fileToLoad)));
                    }
                }

                return new LoadedComponent(dllDirSafeHandle).Own();
            },
            (_, v) => v);
    }

    /// <summary>
    /// Releases each stored handle but does not clear the dictionary.
    /// </summary>
    public void Dispose()
    {
        foreach (var (_, lib) in _libs)
        {
            lib.Dispose();
        }
    }
}

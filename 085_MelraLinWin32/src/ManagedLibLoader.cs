using System.IO;
using System.Reflection;

namespace MelraLin.Win32;

/// <summary>
/// Resolves managed assemblies that ship beside the native libraries (for example vendor SDK wrappers
/// in dependencies\x64\Vendor\). Each registered resolver gets the platform and the resolve request
/// and returns a path for the assemblies it knows, or null to leave the request to the others.
/// A returned path is looked up relative to the program folder and to each platform-specific
/// library folder (<see cref="NativeLibLoader.GetPlatformSpecificRelativeLibPaths"/> of "dependencies").
/// </summary>
public sealed class ManagedLibLoader
{
    private static readonly Lazy<ManagedLibLoader> LazyInstance = new(() => new ManagedLibLoader());

    private readonly object _syncRoot = new();
    private readonly List<Func<PlatformTypeEnum, ResolveEventArgs, string>> _resolvers = new();

    public static ManagedLibLoader Instance => LazyInstance.Value;

    private ManagedLibLoader()
    {
        AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
    }

    /// <summary>
    /// Adds a resolver; with <paramref name="first"/> it is asked before those registered earlier.
    /// </summary>
    public void RegisterLoader(Func<PlatformTypeEnum, ResolveEventArgs, string> resolver, bool first)
    {
        ArgumentNullException.ThrowIfNull(resolver);
        lock (_syncRoot)
        {
            if (first)
                _resolvers.Insert(0, resolver);
            else
                _resolvers.Add(resolver);
        }
    }

    private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
        Func<PlatformTypeEnum, ResolveEventArgs, string>[] resolvers;
        lock (_syncRoot)
            resolvers = _resolvers.ToArray();

        foreach (var resolver in resolvers)
        {
            var path = resolver(NativeLibLoader.Platform, args);
            if (string.IsNullOrEmpty(path))
                continue;

            var file = Candidates(path).FirstOrDefault(f => f.Exists);
            if (file != null)
                return Assembly.LoadFile(file.FullName);
        }

        return null;
    }

    private static IEnumerable<FileInfo> Candidates(string path)
    {
        if (Path.IsPathRooted(path))
        {
            yield return new FileInfo(path);
            yield break;
        }

        yield return new FileInfo(Path.Combine(AppContext.BaseDirectory, path));
        foreach (var dir in NativeLibLoader.GetPlatformSpecificRelativeLibPaths("dependencies"))
            yield return new FileInfo(Path.Combine(dir.FullName, path));
    }
}

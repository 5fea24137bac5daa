using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace MotionCatalyst.Tests.CollectNI;

// MelraLin.Collect.NI.dll is kept out of the test's dependency manifest (refs/119_MelraLin.Collect.NI.props): it is loaded from the
// test folder when first asked for.
internal static class NiAssemblyLoader
{
    [ModuleInitializer]
    internal static void Register() =>
        AssemblyLoadContext.Default.Resolving += (context, name) => name.Name == "MelraLin.Collect.NI"
            ? context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "MelraLin.Collect.NI.dll"))
            : null;
}

using System;

/// <summary>
/// How the string table was first reached: through reflection, with no caller frame, from
/// another assembly or from this one.
/// </summary>
[Flags]
internal enum CallerKind
{
    None = 0,
    ReflectionInvoke = 1,
    NoCaller = 2,
    ExternalAssembly = 4,
    OwnAssembly = 8
}

namespace MelraLin.Win32;

/// <summary>
/// Bitness of the running process, which picks the "x64" or "x86" folder of the shipped libraries.
/// </summary>
public enum PlatformTypeEnum
{
    X86,
    X64,
}

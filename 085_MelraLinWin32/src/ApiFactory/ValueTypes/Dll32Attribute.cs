using System;

namespace MelraLin.Win32.ApiFactory.ValueTypes;

/// <summary>
/// The DLL a native API interface binds to in a 32-bit process.
/// </summary>
[AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
public sealed class Dll32Attribute(string fileName) : Attribute
{
    public string FileName { get; } = fileName;
}

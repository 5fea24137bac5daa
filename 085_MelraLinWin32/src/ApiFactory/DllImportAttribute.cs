using System;
using System.Runtime.InteropServices;

namespace MelraLin.Win32.ApiFactory;

/// <summary>
/// Marks a method of a native API interface (see <see cref="ApiFactory.CreateNativeApi{T}"/>) as an
/// export of the interface's DLL: the export named <see cref="EntryPoint"/> (default: the method
/// name), called with <see cref="CallingConvention"/>, strings marshalled as <see cref="CharSet"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
public sealed class DllImportAttribute : Attribute
{
    public CallingConvention CallingConvention { get; set; } = CallingConvention.Winapi;

    public string EntryPoint { get; set; }

    public CharSet CharSet { get; set; } = CharSet.Ansi;
}

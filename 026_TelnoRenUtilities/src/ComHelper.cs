using System.Runtime.InteropServices;

namespace TelnoRen.Utilities;

/// <summary>
/// Creates COM objects straight from the DLL that implements them, without the class being
/// registered: the DLL is loaded and its class factory asked for the object. The DLL stays loaded
/// for the life of the process.
/// </summary>
public static class ComHelper
{
    private static readonly Guid IidIClassFactory = new Guid("00000001-0000-0000-C000-000000000046");
    private static readonly Guid IidIUnknown = new Guid("00000000-0000-0000-C000-000000000046");

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int DllGetClassObjectDelegate(ref Guid clsid, ref Guid iid, [MarshalAs(UnmanagedType.Interface)] out IClassFactory classFactory);

    [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IClassFactory
    {
        void CreateInstance([MarshalAs(UnmanagedType.IUnknown)] object outer, ref Guid iid, [MarshalAs(UnmanagedType.IUnknown)] out object instance);

        void LockServer([MarshalAs(UnmanagedType.Bool)] bool fLock);
    }

    /// <summary>
    /// Creates the object of class <paramref name="clsid"/> from the DLL at <paramref name="dllPath"/>
    /// and returns it as <typeparamref name="I"/>. A DLL that cannot be loaded, has no class factory
    /// for the class, or an object without the interface throws.
    /// </summary>
    public static I CreateInstanceFromDll<I>(string dllPath, Guid clsid) where I : class
    {
        var module = NativeLibrary.Load(dllPath);
        var entry = NativeLibrary.GetExport(module, "DllGetClassObject");
        var getClassObject = Marshal.GetDelegateForFunctionPointer<DllGetClassObjectDelegate>(entry);
        var iidClassFactory = IidIClassFactory;
        var hr = getClassObject(ref clsid, ref iidClassFactory, out var classFactory);
        Marshal.ThrowExceptionForHR(hr);
        try
        {
            var iidUnknown = IidIUnknown;
            classFactory.CreateInstance(null, ref iidUnknown, out var instance);
            return (I)instance;
        }
        finally
        {
            Marshal.ReleaseComObject(classFactory);
        }
    }
}

/*
 * Builds, at run time, a class that implements a native API interface by forwarding each method to
 * an export of a DLL. CreateNativeApi picks the DLL by process bitness and loads it, then under a
 * lock emits one unmanaged delegate type per interface method and an implementing class whose
 * constructor takes one delegate per method. The methods, delegate types, fields and delegates all
 * share one index. A missing export leaves a null slot, and the emitted method throws when that
 * slot is called.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using MelraLin.Win32.ApiFactory.ValueTypes;

namespace MelraLin.Win32.ApiFactory;

/// <summary>
/// Implements a native API interface at run time: the interface names its DLL with
/// <see cref="Dll32Attribute"/> / <see cref="Dll64Attribute"/> (by the bitness of the process) and
/// each method is an export marked with <see cref="DllImportAttribute"/>. Every method of the
/// returned object calls its export through a marshalling delegate; an export the DLL lacks throws
/// <see cref="EntryPointNotFoundException"/> when that method is called.
/// </summary>
public static class ApiFactory
{
    /// <summary>
    /// All generated types go into this one run-only module; the GUID in each type name lets the
    /// same interface be built more than once without a name clash.
    /// </summary>
    private static readonly ModuleBuilder Module = AssemblyBuilder
        .DefineDynamicAssembly(new AssemblyName("MelraLin.Win32.ApiFactory.Dynamic"), AssemblyBuilderAccess.Run)
        .DefineDynamicModule("MelraLin.Win32.ApiFactory.Dynamic");

    /// <summary>
    /// Held while types are defined in the shared Module, so definitions from concurrent calls do
    /// not interleave.
    /// </summary>
    private static readonly object SyncRoot = new();

    /// <exception cref="ArgumentException">T is not an interface or names no DLL for this process.</exception>
    /// <exception cref="DllNotFoundException">The DLL cannot be loaded.</exception>
    public static T CreateNativeApi<T>() where T : class
    {
        var apiType = typeof(T);
        if (!apiType.IsInterface)
            throw new ArgumentException($"{apiType} is not an interface", nameof(T));

        // Only the attribute for the current bitness is read: in a 64-bit process, an interface
        // marked only with Dll32Attribute yields null here and the ArgumentException below.
        var dllName = Environment.Is64BitProcess
            ? apiType.GetCustomAttribute<Dll64Attribute>()?.FileName
            : apiType.GetCustomAttribute<Dll32Attribute>()?.FileName;
        if (string.IsNullOrEmpty(dllName))
            throw new ArgumentException($"{apiType} names no DLL for a {(Environment.Is64BitProcess ? 64 : 32)}-bit process", nameof(T));

        // Loaded before taking the lock; a DLL that cannot be loaded throws DllNotFoundException
        // here.
        var library = NativeLibrary.Load(dllName);
        // The order of this array fixes the index that links each method to its delegate type,
        // field and constructor slot.
        var methods = apiType.GetMethods();

        lock (SyncRoot)
        {
            var delegateTypes = methods.Select(DefineDelegateType).ToArray();
            var implementation = DefineImplementation(apiType, methods, delegateTypes);

            var delegates = new Delegate[methods.Length];
            for (var i = 0; i < methods.Length; i++)
            {
                var import = methods[i].GetCustomAttribute<DllImportAttribute>();
                // Without an EntryPoint, the method name is the export name, so a method named
                // Beep looks up "Beep".
                var entryPoint = import?.EntryPoint ?? methods[i].Name;
                // An export that is not found leaves delegates[i] null; the emitted method checks
                // for that when it is called.
                if (NativeLibrary.TryGetExport(library, entryPoint, out var address))
                    delegates[i] = Marshal.GetDelegateForFunctionPointer(address, delegateTypes[i]);
            }

            // The array is wrapped so that it reaches the constructor as its single Delegate[]
            // argument rather than being spread into separate arguments.
            return (T)Activator.CreateInstance(implementation, new object[] { delegates });
        }
    }

    /// <summary>
    /// An unmanaged-function-pointer delegate with the method's signature, calling convention and
    /// character set.
    /// </summary>
    private static Type DefineDelegateType(MethodInfo method)
    {
        // A method without the attribute gets the defaults, Winapi and Ansi.
        var import = method.GetCustomAttribute<DllImportAttribute>() ?? new DllImportAttribute();
        var parameters = method.GetParameters();

        var builder = Module.DefineType($"{method.DeclaringType!.Name}_{method.Name}_{Guid.NewGuid():N}",
            TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(MulticastDelegate));

        // The calling convention goes through the constructor and CharSet as a named field, so the
        // marshaller uses both when it calls the function pointer.
        var attributeCtor = typeof(UnmanagedFunctionPointerAttribute).GetConstructor(new[] { typeof(CallingConvention) })!;
        builder.SetCustomAttribute(new CustomAttributeBuilder(attributeCtor, new object[] { import.CallingConvention },
            new[] { typeof(UnmanagedFunctionPointerAttribute).GetField(nameof(UnmanagedFunctionPointerAttribute.CharSet))! },
            new object[] { import.CharSet }));

        // The (object, IntPtr) constructor and Invoke are marked Runtime so that the runtime
        // supplies their bodies, as it does for any delegate type.
        builder.DefineConstructor(MethodAttributes.RTSpecialName | MethodAttributes.HideBySig | MethodAttributes.Public,
                CallingConventions.Standard, new[] { typeof(object), typeof(IntPtr) })
            .SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);

        var invoke = builder.DefineMethod("Invoke",
            MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual,
            method.ReturnType, parameters.Select(p => p.ParameterType).ToArray());
        invoke.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
        for (var i = 0; i < parameters.Length; i++)
            invoke.DefineParameter(i + 1, parameters[i].Attributes & (ParameterAttributes.In | ParameterAttributes.Out), parameters[i].Name);

        return builder.CreateType();
    }

    /// <summary>
    /// A class implementing the interface: its constructor takes one delegate per method (null for
    /// a missing export) and each method hands its arguments to that delegate.
    /// </summary>
    private static Type DefineImplementation(Type apiType, MethodInfo[] methods, Type[] delegateTypes)
    {
        var builder = Module.DefineType($"{apiType.Name}_Native_{Guid.NewGuid():N}",
            TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.Class, typeof(object), new[] { apiType });

        var fields = delegateTypes.Select((t, i) => builder.DefineField($"_f{i}", t, FieldAttributes.Private | FieldAttributes.InitOnly)).ToArray();

        var ctor = builder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(Delegate[]) });
        var il = ctor.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Call, typeof(object).GetConstructor(Type.EmptyTypes)!);
        for (var i = 0; i < fields.Length; i++)
        {
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            // Loads element i of the Delegate[] argument; a null element passes Castclass and
            // stays null in the field.
            il.Emit(OpCodes.Ldc_I4, i);
            il.Emit(OpCodes.Ldelem_Ref);
            il.Emit(OpCodes.Castclass, delegateTypes[i]);
            il.Emit(OpCodes.Stfld, fields[i]);
        }
        il.Emit(OpCodes.Ret);

        for (var i = 0; i < methods.Length; i++)
        {
            var method = methods[i];
            var parameterTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();
            var implementation = builder.DefineMethod(method.Name,
                MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                method.ReturnType, parameterTypes);
            il = implementation.GetILGenerator();

            var bound = il.DefineLabel();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, fields[i]);
            // A non-null delegate jumps to the call; a null one falls through to throw
            // EntryPointNotFoundException.
            il.Emit(OpCodes.Brtrue_S, bound);
            il.Emit(OpCodes.Ldstr, $"{method.Name} is not exported by the native library");
            il.Emit(OpCodes.Newobj, typeof(EntryPointNotFoundException).GetConstructor(new[] { typeof(string) })!);
            il.Emit(OpCodes.Throw);

            il.MarkLabel(bound);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, fields[i]);
            // Argument 0 is this, so the interface arguments are 1 through n and are passed to
            // Invoke in order.
            for (var a = 1; a <= parameterTypes.Length; a++)
                il.Emit(OpCodes.Ldarg, a);
            il.Emit(OpCodes.Callvirt, delegateTypes[i].GetMethod("Invoke")!);
            il.Emit(OpCodes.Ret);

            // Binds the emitted method to the interface method, so the interface call reaches it.
            builder.DefineMethodOverride(implementation, method);
        }

        return builder.CreateType();
    }
}

/*
 * Builds the identity of one DirectShow filter from a device moniker. It reads the moniker's
 * display string, then the CLSID, friendly name and description from the moniker's property bag,
 * and finally the InprocServer32 path registered for that CLSID. Equality and hashing use only the
 * display string. CreateFilter turns such a string back into a moniker and binds it to a COM
 * object of type T.
 */
using MotionCatalyst.Logging;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using Vanara.PInvoke;

namespace MelraLin.Video.DirectShow.Misc;

public sealed class DSFilter : IEquatable<DSFilter>, IDSFilter
{
    internal DSFilter(IMoniker moniker)
    {
        GetValues(moniker);
    }

    private Guid CLSID { get; set; }

    public string Description { get; private set; }

    public string FileName { get; private set; }

    public string MonikerString { get; private set; }

    public string Name { get; private set; }

    private void GetValues(IMoniker moniker)
    {
        // This runs outside the try, so a failing GetDisplayName propagates out of the
        // constructor.
        MonikerString = GetMonikerString(moniker) ?? "";

        try
        {
            var bagId = typeof(DirectShowLib.IPropertyBag).GUID;
            // Asks the moniker for its IPropertyBag; a failure skips all three reads, leaving Name
            // and Description null.
            moniker.BindToStorage(null, null, ref bagId, out var bagObj);
            var bag = (DirectShowLib.IPropertyBag)bagObj;
            try
            {
                CLSID = GetCLSID(bag);
                Name = GetPropertySafe(bag, "FriendlyName");
                Description = GetPropertySafe(bag, "Description");
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(bag);
            }
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, $"Failed to get filter values for moniker {MonikerString}");
        }

        // Runs even after a failed bag read, with CLSID still at its default.
        FileName = GetFileName(CLSID) ?? "";
    }

    /// <summary>
    /// Returns default when the bind context or parsing fails, but exceptions from BindToObject or
    /// the cast propagate. T's GUID is the interface ID requested.
    /// </summary>
    public static T? CreateFilter<T>(string monikerString)
    {
        IMoniker? moniker = null;

        // Create bind context
        if (Ole32.CreateBindCtx(0, out var bindCtx) != HRESULT.S_OK || bindCtx == null)
            return default;

        // Receives the count of characters MkParseDisplayName consumed; the value is not read
        // afterwards.
        var empty = 0u;

        try
        {
            if (Ole32.MkParseDisplayName(bindCtx, monikerString, ref empty, ref moniker) != HRESULT.S_OK)
                return default;

            try
            {
                var id = typeof(T).GUID;
                moniker.BindToObject(bindCtx, null, ref id, out var obj);
                return (T)obj;
            }
            finally
            {
                // Only the moniker is released here; the bound object goes to the caller.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(moniker);
            }
        }
        finally
        {
            System.Runtime.InteropServices.Marshal.ReleaseComObject(bindCtx);
        }
    }


    private static string GetMonikerString(IMoniker moniker)
    {
        moniker.GetDisplayName(null, null, out var output);
        return output;
    }

    private static string GetPropertySafe(DirectShowLib.IPropertyBag bagObj, string property)
    {
        try
        {
            var hr = bagObj.Read(property, out var propertyValue, null);
            // Any non-negative HRESULT counts as success; a missing, empty or non-string value
            // yields an empty string.
            return hr == 0 || hr >= 0
                ? propertyValue as string is { Length: > 0 } s ? s : string.Empty
                : string.Empty;
        }
        catch (Exception ex)
        {
            return string.Empty;
        }
    }

    private static Guid GetCLSID(DirectShowLib.IPropertyBag bag)
    {
        if (!Guid.TryParse(GetPropertySafe(bag, "CLSID"), out var result))
            return Guid.Empty;
        return result;
    }

    private static string GetFileName(Guid clsid)
    {
        try
        {
            // Guid.ToString() gives the unbraced form, so the braces are added to match the
            // registry key name.
            var keyPath = "CLSID\\{" + clsid.ToString() + "}\\InprocServer32";
            using var key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(keyPath);
            // Reads the key's default value; a missing key or a non-string value gives null.
            return key?.GetValue("") as string;
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public bool Equals(DSFilter? other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        // Two instances built from the same moniker compare equal, even though they are different
        // objects.
        return MonikerString == other.MonikerString;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        return obj.GetType() == GetType() && Equals((DSFilter)obj);
    }

    public override int GetHashCode()
    {
        return MonikerString == null ? 0 : MonikerString.GetHashCode();
    }

    public static bool operator ==(DSFilter? left, DSFilter? right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(DSFilter? left, DSFilter? right)
    {
        return !Equals(left, right);
    }
}

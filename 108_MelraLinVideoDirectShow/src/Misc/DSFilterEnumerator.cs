using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using MotionCatalyst.Logging;

namespace MelraLin.Video.DirectShow.Misc;

public sealed class DSFilterEnumerator : IDSFilterEnumerator
{
    private readonly Guid _category;

    /// <summary>
    ///     Serializes rebuilds of the filter list by <see cref="Update" />.
    /// </summary>
    private readonly Lock _syncRoot = new();

    /// <summary>
    /// Update assigns a new list instead of clearing this one, so a list handed out earlier by
    /// Filters is not modified.
    /// </summary>
    private volatile List<IDSFilter> _filters = new();

    public DSFilterEnumerator(Guid category)
    {
        _category = category;
    }

    public IEnumerable<IDSFilter> Filters => _filters;

    public void Update()
    {
        using var scope = _syncRoot.EnterScope();

        // Published when Update leaves, so an early return or a thrown HRESULT leaves the list
        // empty rather than stale, and readers keep the previous list until then.
        var filters = new List<IDSFilter>();

        var enumDevices = (DirectShowLib.ICreateDevEnum)new DirectShowLib.CreateDevEnum();
        try
        {
            var hr = enumDevices.CreateClassEnumerator(_category, out var enumMk, 0);
            // Throws only for failure codes. S_FALSE passes through to the check below.
            DirectShowLib.DsError.ThrowExceptionForHR(hr);
            if (hr == 1 || enumMk == null)
            {
                // S_FALSE or a null enumerator means there is no class enumerator at all for the
                // category - there is nothing to enumerate, and this is no error.
                Log.Video.Info($"No class enumerator found for category {_category}, no filters can be enumerated");
                return;
            }

            try
            {
                var mk = new System.Runtime.InteropServices.ComTypes.IMoniker[1];
                // Next returns 0 (S_OK) for each moniker fetched. S_FALSE or a failure ends the
                // loop.
                while (enumMk.Next(1, mk, IntPtr.Zero) == 0)
                {
                    var moniker = mk[0];
                    try
                    {
                        filters.Add(new DSFilter(moniker));
                    }
                    finally
                    {
                        // DSFilter reads everything it needs in its constructor and keeps no
                        // reference, so the moniker is released at once.
                        Marshal.ReleaseComObject(moniker);
                    }
                }
            }
            finally
            {
                Marshal.ReleaseComObject(enumMk);
            }
        }
        finally
        {
            _filters = filters;
            Marshal.ReleaseComObject(enumDevices);
        }
    }
}

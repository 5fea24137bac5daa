/*
 * Keeps a snapshot of a graph's filters as a list that owns one COM reference per filter and
 * releases each on Dispose. Taking a snapshot, changing the graph, then calling FindAddedFilters
 * yields a second owned list of only the filters absent from the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace MelraLin.Video.DirectShow.Misc;

public sealed class OwnedBaseFilterList : List<IBaseFilter>, IDisposable
{
    private OwnedBaseFilterList(IReadOnlyCollection<IBaseFilter> list)
    {
        AddRange(list);
    }

    public static OwnedBaseFilterList GetAllFilters(IGraphBuilder graphBuilder) =>
        new(GetAllFiltersInternal(graphBuilder).ToList());

    public void Dispose()
    {
        foreach (IBaseFilter baseFilter in this)
        {
            Marshal.ReleaseComObject(baseFilter);
        }
    }

    public OwnedBaseFilterList FindAddedFilters(IGraphBuilder graphBuilder) =>
        new(FindAddedFiltersInternal(graphBuilder).ToList());

    public IEnumerable<IBaseFilter> FindAddedFiltersInternal(IGraphBuilder graphBuilder)
    {
        foreach (IBaseFilter baseFilter in GetAllFiltersInternal(graphBuilder))
        {
            // A filter already in the list arrives with an extra reference from the enumerator,
            // released here so only new filters stay held.
            if (Contains(baseFilter))
            {
                Marshal.ReleaseComObject(baseFilter);
                continue;
            }

            yield return baseFilter;
        }
    }

    private static IEnumerable<IBaseFilter> GetAllFiltersInternal(IGraphBuilder graphBuilder)
    {
        ArgumentNullException.ThrowIfNull(graphBuilder);

        DsError.ThrowExceptionForHR(graphBuilder.EnumFilters(out IEnumFilters enumFilters));
        try
        {
            var baseFilter = new IBaseFilter[1];

            // Each call fetches one filter into the one-slot buffer and returns 0 only when one
            // was fetched.
            while (enumFilters.Next(baseFilter.Length, baseFilter, IntPtr.Zero) == 0)
            {
                yield return baseFilter[0];
            }
        }
        finally
        {
            Marshal.ReleaseComObject(enumFilters);
        }
    }
}

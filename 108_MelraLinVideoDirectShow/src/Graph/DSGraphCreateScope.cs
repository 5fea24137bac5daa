/*
 * Owns the COM objects behind one DirectShow graph and releases them in Dispose: the ROT entry and
 * IC manager first, then the builder's log file is detached and its stream closed, and the two
 * builder references are released last.
 */
using System;
using System.IO;
using DirectShowLib;
using MelraLin.Utils;
using MelraLin.Video.DirectShow.Misc;
using MotionCatalyst.Logging;

namespace MelraLin.Video.DirectShow.Graph;

public class DSGraphCreateScope : IDisposable
{
    public readonly ICaptureGraphBuilder2 CCaptureGraphBuilder2;
    protected internal readonly IGraphBuilder CGraphBuilder;
    private readonly DSGraphICManager _dsGraphIcManager;
    private readonly long _graphID;
    private readonly FileStream? _graphLoggingFileStream;
    private readonly DsROTEntry _rotEntry;

    private bool _isDisposed;
    public virtual void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _rotEntry?.Dispose();
            _dsGraphIcManager.Dispose();
            CGraphBuilder.SetLogFile(IntPtr.Zero);

            _graphLoggingFileStream?.Dispose();

            // A count above zero means other references to the builder remain; it is only logged,
            // not treated as an error.
            if (ComUtils.ReleaseComObject(CGraphBuilder) > 0) Log.Video.Debug($"{nameof(CGraphBuilder)} refs > 0");
            if (ComUtils.ReleaseComObject(CCaptureGraphBuilder2) > 0) Log.Video.Debug($"{nameof(CCaptureGraphBuilder2)} refs > 0");
        }
        finally
        {
            // Set in finally so a throw midway still makes later Dispose calls return early.
            _isDisposed = true;
        }
    }

    private static readonly ThreadSafeCounter ThreadSafeCounter = new(0);
}

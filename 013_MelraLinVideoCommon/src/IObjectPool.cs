/*
 * Declares a disposable pool that hands out objects by requested size, takes them back singly or
 * all at once, pre-allocates, and reports counts.
 */
using System;
using MelraLin.Collect.Core;
using MotionCatalyst.Logging;
using Nito.Collections;

namespace MelraLin.Video.Common;

public interface IObjectPool<TObject, in TSize> : IDisposable {
    long NumObjects { get; }
    long NumObjectsReleased { get; }
    long NumObjectsAllocated { get; }
    void FlushAll();
    TObject GetObject(TSize objectSize);
    void ReleaseAll();
    void ReleaseObject(TObject obj);
    void PreAllocate(TSize size, int num);
}

/*
 * Owns a DSGraphEncodeFrames and passes this delegate queue to it as both its COM owner and its
 * window message handler. Callers reach the graph only through an IGraphEncodeFrames wrapper that
 * Wrapper.Create builds with this queue. Disposal is invoked through the queue and disposes the
 * graph before the queue's own base disposal.
 */
using System;
using TelnoRen.Video.DirectShow.GraphClasses;
using TelnoRen.Video.Interfaces;
using TelnoRen.Utilities.Threads.DelegateQueue;
using TelnoRen.Utilities.Threads.ThreadSafeWrapper;

namespace TelnoRen.Video.DirectShow.ControlClasses
{
  public class DSGraphEncodeFramesControl : SuperDelegateQueue, IDisposable
  {
    readonly DSGraphEncodeFrames _wrapper;
    IGraphEncodeFrames _encoder;
    public bool Running { get { return _wrapper.Running; } }

    public DSGraphEncodeFramesControl()
      : base()
    {
      _wrapper = new DSGraphEncodeFrames(this, this);
    }

    ~DSGraphEncodeFramesControl()
    {
      Dispose(false);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        Dispose();
      }
    }

    public new void Dispose()
    {
      if (disposed) return;
      Invoke(new Action(Internal_Dispose), new object[0]);
    }

    void Internal_Dispose()
    {
      if (disposed) return;
      _wrapper.Dispose();
      base.Dispose();
    }
    public IGraphEncodeFrames Encoder
    {
      get
      {
        // The wrapper is built once, on first access, and cached, so later reads return the same
        // object.
        if (_encoder == null)
          _encoder = Wrapper.Create(typeof (IGraphEncodeFrames), _wrapper, this) as IGraphEncodeFrames;
        return _encoder;
      }
    }
  }
}

/*
 * A disposable renderer that exposes the IVideoElement it draws to.
 */
using System;

namespace TelnoRen.Video.Interfaces
{
    public interface IVideoRenderer : IDisposable
    {
        IVideoElement VideoElement { get; }
    }
}

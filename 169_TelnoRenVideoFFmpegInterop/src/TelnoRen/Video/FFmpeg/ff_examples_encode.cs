/*
 * A disposable class whose Dispose method does nothing.
 */
using System;

namespace TelnoRen.Video.FFmpeg
{
    public class ff_examples_encode : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

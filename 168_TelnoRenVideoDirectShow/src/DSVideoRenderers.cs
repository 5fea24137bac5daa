/*
 * Keeps the renderers of one graph in a list, guarded by a lock on the list itself, and runs each
 * graph step on every renderer in insertion order. Graph sources call CreateAll, AddAll and
 * ConnectAll while building a graph and Cleanup while taking it down. They also lock the same
 * public list around some of these calls, which works because a Monitor lock can be taken again by
 * the thread that already holds it.
 */
#region

using System.Collections;
using System.Collections.Generic;
using DirectShowLib;
using TelnoRen.Video.Interfaces;

#endregion

namespace TelnoRen.Video.DirectShow
{
    public class DSVideoRenderers
    {
        /// <summary>
        /// Public so that graph sources can lock on it; every member here locks it too, so an
        /// outside lock holds off all of them.
        /// </summary>
        public readonly List<IVideoRenderer> renderers;

        public DSVideoRenderers()
        {
            renderers = new List<IVideoRenderer>();
        }

        public void Add(IVideoRenderer n)
        {
            lock (renderers)
            {
                // Nothing checks for duplicates, so a renderer added twice is run twice by each
                // graph step.
                renderers.Add(n);
            }
        }

        public void Remove(IVideoRenderer n)
        {
            lock (renderers)
            {
                // Removes the first equal entry only; the synchronized wrapper takes the list's
                // SyncRoot lock in addition to the lock already held here.
                ArrayList.Synchronized(renderers).Remove(n);
            }
        }

        public bool Contains(IVideoElement element)
        {
            return Get(element) != null;
        }

        public int Count()
        {
            lock (renderers)
            {
                return renderers.Count;
            }
        }

        public IVideoRenderer Get(IVideoElement element)
        {
            lock (renderers)
            {
                foreach (var r in renderers)
                {
                    // The first renderer whose element compares equal by Equals is returned, and
                    // null is returned when none does.
                    if (r.VideoElement.Equals(element))
                    {
                        return r;
                    }
                }
            }
            return null;
        }

        public IVideoRenderer Get(IBaseFilter videoFilter)
        {
            lock (renderers)
            {
                foreach (var r in renderers)
                {
                    // Matches by reference, since == between interface types compares references.
                    if (r.VideoFilter == videoFilter)
                    {
                        return r;
                    }
                }
            }
            return null;
        }

        #region Graph Functions

        public void Cleanup()
        {
            lock (renderers)
            {
                foreach (var r in renderers)
                {
                    r.Cleanup();
                }
            }
        }

        public void ConnectAll(ICaptureGraphBuilder2 captureGraphBuilder2,
                               IBaseFilter filter)
        {
            lock (renderers)
            {
                foreach (var r in renderers)
                {
                    r.Connect(captureGraphBuilder2, filter);
                }
            }
        }

        public void CreateAll()
        {
            lock (renderers)
            {
                foreach (var r in renderers)
                {
                    r.Create();
                }
            }
        }

        public void AddAll(IGraphBuilder graphBuilder)
        {
            lock (renderers)
            {
                foreach (var r in renderers)
                {
                    r.Add(graphBuilder);
                }
            }
        }

        public void ResetAll()
        {
            lock (renderers)
            {
                foreach (var r in renderers)
                {
                    r.Reset();
                    // Forms-based elements get their own Reset after the renderer's Reset.
                    if (r.VideoElement is IVideoElementForms)
                    {
                        ((IVideoElementForms)r.VideoElement).Reset();
                    }
                }
            }
        }

        public void Repaint()
        {
            lock (renderers)
            {
                foreach (var r in renderers)
                {
                    r.Repaint();
                }
            }
        }

        #endregion
    }
}

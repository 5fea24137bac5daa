/*
 * Bridges COM connection-point events from a source object to .NET delegates for the events
 * OnStart, OnTransfer, OnActivate, OnDeactivate, OnDisconnect and OnStop. The constructor only
 * stores the source. The first handler added to any event looks up a single connection point
 * through Init. Each add creates its own sink helper, advises it on that connection point and
 * keeps the returned cookie, so every handler is a separate COM connection tracked in one shared
 * list. Each remove unadvises the first matching helper, and when the last one goes it releases
 * the connection point and drops the list, so a later add starts over with Init.
 */
namespace Easy2AcquireCom
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    /// <summary>
    ///Wrapper class for event _ISenderEvents
    ///</summary>
    internal sealed partial class _ISenderEvents_EventProvider : _ISenderEvents_Event, IDisposable
    {
        
        /// <summary>
        /// Event source cast in the constructor; it is kept for the object's lifetime so Init can
        /// look up the connection point again after a full release.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// One sink helper per added handler, across all six events. It is null before the first
        /// add and again after the last remove, which is why every remove checks it first.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Connection point shared by all handlers of all six events. Null means no connection
        /// exists yet, and the add accessors use that to decide whether Init must run.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Only called from the add accessors while the instance lock is held and m_ConnectionPoint
        /// is null.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmpConnectionPoint = null;
            // Interface identifier of the outgoing event interface, built from a fixed 16-byte
            // table that must match the one the source exposes.
            System.Guid tmpIID = new System.Guid(new byte[] {
                        178, (Byte)42, 208, (Byte)214, 206, 150, (Byte)42, (Byte)79, 154, (Byte)76, 97, 78, (Byte)129, 1, 168, 64});
            // If the source throws here, m_ConnectionPoint stays null, nothing is added to the
            // list, and the next add tries the lookup again.
            m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
            m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(tmpConnectionPoint));
            // A fresh list starts here because the previous one, if any, was set to null when the
            // connection point was released.
            m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// The six event accessors below share one pattern and differ only in which delegate field
        /// of the sink helper they set or compare.
        /// </summary>
        public event _ISenderEvents_OnStartEventHandler OnStart
        {
            add
            {
                // Every add and remove locks the same instance, so list changes, connection setup
                // and teardown never interleave between threads.
                lock (this)
                {
                    // The connection point is created lazily on the first subscription, so
                    // constructing the provider makes no COM connection.
                    if ((m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    // A new helper is created for each handler, even if the same handler is added
                    // twice; both then receive callbacks and need two removes.
                    _ISenderEvents_SinkHelper tmpSinkHelper = new _ISenderEvents_SinkHelper();
                    System.Int32 tmpCookie;
                    // Advise hands the helper to the source as a callback target and returns a
                    // cookie that identifies this one connection. If Advise throws, the helper is
                    // never added to the list.
                    m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                    tmpSinkHelper.m_dwCookie = tmpCookie;
                    // Only this event's delegate field is set, which lets remove tell which event
                    // a helper belongs to, since its other delegate fields stay null.
                    tmpSinkHelper.m_OnStartDelegate = value;
                    // The list is the only record of the cookie, so a helper missing from it could
                    // not be unadvised later.
                    m_aEventSinkHelpers.Add(tmpSinkHelper);
                }
            }
            // Removing a handler that was never added, or removing when nothing is subscribed,
            // leaves every field unchanged.
            remove
            {
                lock (this)
                {
                    // Null here means no handler of any event is subscribed, so there is nothing
                    // to search.
                    if ((m_aEventSinkHelpers != null))
                    {
                        // Holds the count before any removal. A value of 1 therefore means the
                        // matched helper is the last one in the list.
                        System.Int32 tmpCount = m_aEventSinkHelpers.Count;
                        for (System.Int32 i = 0; (i < tmpCount); i = (i + 1))
                        {
                            _ISenderEvents_SinkHelper tmpSinkHelper = ((_ISenderEvents_SinkHelper)(m_aEventSinkHelpers[i]));
                            // Delegate equality compares target and method, so a handler removes
                            // the helper it was added with. Helpers for other events have a null
                            // field here and are skipped.
                            if ((((tmpSinkHelper.m_OnStartDelegate != null) && tmpSinkHelper.m_OnStartDelegate.Equals(value)) 
                                        == true))
                            {
                                // The loop stops right after this removal, so the shifted indices
                                // are never read.
                                m_aEventSinkHelpers.RemoveAt(i);
                                // Unadvise with the stored cookie ends only this handler's COM
                                // connection. Any other helpers stay connected.
                                m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                                // Example: add OnStart handler A and OnStop handler B, giving two
                                // helpers. Removing A sees a count of 2 and keeps the connection
                                // point. Removing B sees a count of 1 and releases it.
                                if ((tmpCount == 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                // Only the first matching helper is removed, so a handler added
                                // twice needs two removes.
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same add and remove logic as OnStart, using the helper's m_OnTransferDelegate field.
        /// </summary>
        public event _ISenderEvents_OnTransferEventHandler OnTransfer
        {
            add
            {
                lock (this)
                {
                    if ((m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    _ISenderEvents_SinkHelper tmpSinkHelper = new _ISenderEvents_SinkHelper();
                    System.Int32 tmpCookie;
                    m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                    tmpSinkHelper.m_dwCookie = tmpCookie;
                    tmpSinkHelper.m_OnTransferDelegate = value;
                    m_aEventSinkHelpers.Add(tmpSinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if ((m_aEventSinkHelpers != null))
                    {
                        System.Int32 tmpCount = m_aEventSinkHelpers.Count;
                        for (System.Int32 i = 0; (i < tmpCount); i = (i + 1))
                        {
                            _ISenderEvents_SinkHelper tmpSinkHelper = ((_ISenderEvents_SinkHelper)(m_aEventSinkHelpers[i]));
                            if ((((tmpSinkHelper.m_OnTransferDelegate != null) && tmpSinkHelper.m_OnTransferDelegate.Equals(value)) 
                                        == true))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                                if ((tmpCount == 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same add and remove logic as OnStart, using the helper's m_OnActivateDelegate field.
        /// </summary>
        public event _ISenderEvents_OnActivateEventHandler OnActivate
        {
            add
            {
                lock (this)
                {
                    if ((m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    _ISenderEvents_SinkHelper tmpSinkHelper = new _ISenderEvents_SinkHelper();
                    System.Int32 tmpCookie;
                    m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                    tmpSinkHelper.m_dwCookie = tmpCookie;
                    tmpSinkHelper.m_OnActivateDelegate = value;
                    m_aEventSinkHelpers.Add(tmpSinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if ((m_aEventSinkHelpers != null))
                    {
                        System.Int32 tmpCount = m_aEventSinkHelpers.Count;
                        for (System.Int32 i = 0; (i < tmpCount); i = (i + 1))
                        {
                            _ISenderEvents_SinkHelper tmpSinkHelper = ((_ISenderEvents_SinkHelper)(m_aEventSinkHelpers[i]));
                            if ((((tmpSinkHelper.m_OnActivateDelegate != null) && tmpSinkHelper.m_OnActivateDelegate.Equals(value)) 
                                        == true))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                                if ((tmpCount == 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same add and remove logic as OnStart, using the helper's m_OnDeactivateDelegate field.
        /// </summary>
        public event _ISenderEvents_OnDeactivateEventHandler OnDeactivate
        {
            add
            {
                lock (this)
                {
                    if ((m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    _ISenderEvents_SinkHelper tmpSinkHelper = new _ISenderEvents_SinkHelper();
                    System.Int32 tmpCookie;
                    m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                    tmpSinkHelper.m_dwCookie = tmpCookie;
                    tmpSinkHelper.m_OnDeactivateDelegate = value;
                    m_aEventSinkHelpers.Add(tmpSinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if ((m_aEventSinkHelpers != null))
                    {
                        System.Int32 tmpCount = m_aEventSinkHelpers.Count;
                        for (System.Int32 i = 0; (i < tmpCount); i = (i + 1))
                        {
                            _ISenderEvents_SinkHelper tmpSinkHelper = ((_ISenderEvents_SinkHelper)(m_aEventSinkHelpers[i]));
                            if ((((tmpSinkHelper.m_OnDeactivateDelegate != null) && tmpSinkHelper.m_OnDeactivateDelegate.Equals(value)) 
                                        == true))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                                if ((tmpCount == 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same add and remove logic as OnStart, using the helper's m_OnDisconnectDelegate field.
        /// </summary>
        public event _ISenderEvents_OnDisconnectEventHandler OnDisconnect
        {
            add
            {
                lock (this)
                {
                    if ((m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    _ISenderEvents_SinkHelper tmpSinkHelper = new _ISenderEvents_SinkHelper();
                    System.Int32 tmpCookie;
                    m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                    tmpSinkHelper.m_dwCookie = tmpCookie;
                    tmpSinkHelper.m_OnDisconnectDelegate = value;
                    m_aEventSinkHelpers.Add(tmpSinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if ((m_aEventSinkHelpers != null))
                    {
                        System.Int32 tmpCount = m_aEventSinkHelpers.Count;
                        for (System.Int32 i = 0; (i < tmpCount); i = (i + 1))
                        {
                            _ISenderEvents_SinkHelper tmpSinkHelper = ((_ISenderEvents_SinkHelper)(m_aEventSinkHelpers[i]));
                            if ((((tmpSinkHelper.m_OnDisconnectDelegate != null) && tmpSinkHelper.m_OnDisconnectDelegate.Equals(value)) 
                                        == true))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                                if ((tmpCount == 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same add and remove logic as OnStart, using the helper's m_OnStopDelegate field.
        /// </summary>
        public event _ISenderEvents_OnStopEventHandler OnStop
        {
            add
            {
                lock (this)
                {
                    if ((m_ConnectionPoint == null))
                    {
                        this.Init();
                    }
                    _ISenderEvents_SinkHelper tmpSinkHelper = new _ISenderEvents_SinkHelper();
                    System.Int32 tmpCookie;
                    m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                    tmpSinkHelper.m_dwCookie = tmpCookie;
                    tmpSinkHelper.m_OnStopDelegate = value;
                    m_aEventSinkHelpers.Add(tmpSinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if ((m_aEventSinkHelpers != null))
                    {
                        System.Int32 tmpCount = m_aEventSinkHelpers.Count;
                        for (System.Int32 i = 0; (i < tmpCount); i = (i + 1))
                        {
                            _ISenderEvents_SinkHelper tmpSinkHelper = ((_ISenderEvents_SinkHelper)(m_aEventSinkHelpers[i]));
                            if ((((tmpSinkHelper.m_OnStopDelegate != null) && tmpSinkHelper.m_OnStopDelegate.Equals(value)) 
                                        == true))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                                if ((tmpCount == 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Only casts and stores the source. An object that does not support
        /// IConnectionPointContainer fails the cast here, before any handler is added.
        /// </summary>
        public _ISenderEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Teardown is handed to Release before finalization is suppressed, so suppression only
        /// happens if Release returns normally.
        /// </summary>
        public void Dispose()
        {
            this.Release();
            // Tells the runtime not to run this object's finalizer, because cleanup has already
            // been done explicitly.
            GC.SuppressFinalize(this);
        }
    }
}

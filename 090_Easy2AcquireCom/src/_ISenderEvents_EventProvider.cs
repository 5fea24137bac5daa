namespace Easy2AcquireCom
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Release of the provider: every sink still advised is unadvised and the connection point is
    /// released, on Dispose or, if Dispose was never called, when the provider is finalized.
    /// </summary>
    internal sealed partial class _ISenderEvents_EventProvider
    {
        ~_ISenderEvents_EventProvider()
        {
            this.Release();
        }

        private void Release()
        {
            lock (this)
            {
                if ((m_ConnectionPoint == null))
                {
                    return;
                }
                try
                {
                    foreach (_ISenderEvents_SinkHelper tmpSinkHelper in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                }
                catch (Exception)
                {
                    // The component may already be gone; nothing is left to release then.
                }
                finally
                {
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
        }
    }
}

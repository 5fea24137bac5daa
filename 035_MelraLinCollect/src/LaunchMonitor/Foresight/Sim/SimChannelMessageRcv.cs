using MelraLin.Collect.LaunchMonitor.Foresight.Sdk;
using System;
using System.Threading;

namespace MelraLin.Collect.LaunchMonitor.Foresight.Sim
{
    /// <summary>
    /// Holds an auto-reset event that another thread signals when a sim message arrives, plus a
    /// slot for that message.
    /// </summary>
    public class SimChannelMessageRcv
    {
        public MessageBuilder m_RecievedMsg;
        public EventWaitHandle m_WaitEvnt;
        private bool m_WaitOK;

        public SimChannelMessageRcv()
        {
            m_WaitEvnt = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        /// <summary>
        /// Wait for a sim message to be received on the named pipe
        /// </summary>
        /// <param name="TimeoutMS"></param>
        /// <returns></returns>
        public bool WaitForSimMessage(int TimeoutMS)
        {
            // Polls in 50 ms steps, so the real wait can run up to about 50 ms past TimeoutMS. For
            // example, TimeoutMS 120 returns after about 150 ms.
            bool bTimeout = false;
            DateTime StartTime = DateTime.Now;

            // m_WaitOK is cleared on entry so that each call waits for a new message.
            m_WaitOK = false;
            while ((m_WaitOK == false) && (bTimeout == false))
            {
                try
                {
                    m_WaitOK = m_WaitEvnt.WaitOne(50, false);
                }
                catch (Exception)
                {
                    m_WaitOK = false;
                    break;
                }
                if (m_WaitOK == false)
                {
                    // This uses wall-clock time, so a change to the system clock can shorten or
                    // lengthen the timeout.
                    double ElapsedMS = (DateTime.Now - StartTime).TotalMilliseconds;
                    if (ElapsedMS >= TimeoutMS)
                        bTimeout = true;
                }
            }
            if (bTimeout == true)
                m_WaitOK = false;

            return m_WaitOK;
        }
    }
}

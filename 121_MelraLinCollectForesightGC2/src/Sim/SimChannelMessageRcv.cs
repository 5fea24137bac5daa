namespace MelraLin.Collect.ForesightGC2.Sim;

using System.Threading;

using MelraLin.Collect.ForesightGC2.Sdk;

public class SimChannelMessageRcv
{
    /// <summary>
    /// Set by the receiving side before it signals m_WaitEvnt.
    /// </summary>
    public MessageBuilder m_RecievedMsg;
	public EventWaitHandle m_WaitEvnt;

    private bool m_WaitOK;

    public SimChannelMessageRcv()
    {
        // AutoReset, so one Set releases exactly one WaitOne and then the event closes again.
        m_WaitEvnt = new EventWaitHandle(false, EventResetMode.AutoReset);
    }

    /// <summary>
    /// Returns true once the event is signalled, or false after about TimeoutMS; polls in 50 ms
    /// slices so the timeout is checked between waits.
    /// </summary>
    public bool WaitForSimMessage(int TimeoutMS)
    {
        bool QuitWait = false;
        var StartTime = DateTime.Now;

        // m_WaitOK is cleared on entry so that each call waits for a new message.
        m_WaitOK = false;
        while (m_WaitOK == false && QuitWait == false)
        {
            // Short sleep is to yield the CPU to other threads
            try 
            {
	            m_WaitOK = m_WaitEvnt.WaitOne(50, false);
            }
            catch (Exception)
            {
	            // A disposed or abandoned handle ends the wait immediately with false.
	            m_WaitOK = false;
	            break;
            }
            if (m_WaitOK == false)
            {
                if ((DateTime.Now - StartTime).TotalMilliseconds >= TimeoutMS)
                {
                    QuitWait = true;
                }
            }
        }

        if (QuitWait == true)
        {
            // We'll set this to false while we're at it so that we
            // don't get confused when a multi-channel message comes back.
            m_WaitOK = false;
        }

        return m_WaitOK;
    }
}

/*
 * Reads SMI messages on a BackgroundWorker thread. Each pass does a blocking read of up to
 * MAX_MSG_BUFFER characters from m_PipeReader, which must be set before StartReaderThread, and
 * passes any non-empty read, parsed into a MessageBuilder, to ProgressChanged handlers.
 * StopReaderThread sets the flag checked before and after each read.
 */
using MelraLin.Collect.LaunchMonitor.Foresight.Sdk;
using System;
using System.ComponentModel;
using System.IO;

namespace MelraLin.Collect.LaunchMonitor.Foresight.Sim
{
    public class PipeReader : BackgroundWorker
    {
        public StreamReader m_PipeReader;
        private bool m_ShutdownThread;

        public PipeReader()
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            DoWork += PipeReader_DoWork;
        }

        public void StartReaderThread()
        {
            m_ShutdownThread = false;
            RunWorkerAsync();
        }

        public void StopReaderThread()
        {
            m_ShutdownThread = true;
            CancelAsync();
        }

        // This event handler is where the actual,
        // potentially time-consuming work is done.
        private void PipeReader_DoWork(object sender,
                                       DoWorkEventArgs e)
        {
            while (!m_ShutdownThread)
            {
                if (e.Cancel)
                    break;

                // A fresh buffer per read, because MessageBuilder parses the whole array and
                // leftover text from a longer earlier message would be parsed again.
                var rcvMsg = new char[MessageDefs.MAX_MSG_BUFFER];

                try
                {
                    int bytesRead = m_PipeReader.Read(rcvMsg, 0, (rcvMsg.Length));

                    if ((m_ShutdownThread) || e.Cancel)
                        break;

                    if (bytesRead > 0)
                    {
                        var rxMsg = new MessageBuilder(rcvMsg);
                        ReportProgress(0, rxMsg);
                    }
                }
                catch (Exception)
                {
                    // An exception during shutdown just ends the loop; otherwise it is rethrown.
                    if (m_ShutdownThread)
                        break;
                    throw;
                }
            }
        }
    }
}

using System.ComponentModel;

namespace MelraLin.Collect.ForesightGC2.Sim;

using MelraLin.Collect.ForesightGC2.Sdk;

/// <summary>
/// Background reader that hands each pipe chunk to ProgressChanged handlers as a MessageBuilder.
/// </summary>
public sealed class PipeReader : BackgroundWorker
{
    /// <summary>
    /// Must be assigned before StartReaderThread; the worker reads from it without a null check.
    /// </summary>
    public StreamReader m_PipeReader;
	private bool m_ShutdownThread;
	
    public PipeReader() : base()
	{
		base.WorkerReportsProgress = true;
		base.WorkerSupportsCancellation = true;
		base.DoWork += PipeReader_DoWork;
	}
	
    public void StartReaderThread()
	{
		m_ShutdownThread = false;
		// RunWorkerAsync throws if the worker is already running, so Start must not be called
		// twice without a completed stop.
		base.RunWorkerAsync();
	}
	
    public void StopReaderThread()
	{
		m_ShutdownThread = true;
		// Read blocks, so the flag is only seen once Read returns, usually when the pipe is
		// closed.
		base.CancelAsync();
	}
	
    private void PipeReader_DoWork(object? sender, DoWorkEventArgs e)
	{
		while (!(m_ShutdownThread || e.Cancel))
		{
			// A fresh buffer per read, because the MessageBuilder passed to ReportProgress is
			// handled on another thread and must not see the next read.
			char[] buffer = new char[MessageDefs.MAX_MSG_BUFFER];
			try
			{
				int NumChar = m_PipeReader.Read(buffer, 0, buffer.Length);
                
                // If m_ShutdownThread = true then Read has been interupted due to closing of pipe so we exit.
                if (m_ShutdownThread || e.Cancel) 
                {
					break;  
				}
                
                // Zero characters means end of stream; the loop keeps calling Read until stopped.
                if (NumChar > 0)
				{
					var RxMsg = new MessageBuilder(buffer);
					base.ReportProgress(0, RxMsg);
				}
			}			
			catch 
			{
				// There is a bad race condition on shutdown where this can fire even when the pipe is closed;
				// then the loop just ends; other failures go to the worker's RunWorkerCompleted
				// error.
				if (m_ShutdownThread)
					break;
				throw;
			}			
		}
	}
}

/*
 * Signals that Process.Start returned no process; the constructor records the start info's file
 * name, arguments and working directory with AddVar.
 */
using System;
using System.Diagnostics;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Utilities.ProcessHelpers
{
    internal class ProcessStartException : System.Exception
    {
        public ProcessStartException(ProcessStartInfo startInfo) : base("Unable to start process")
        {
            this.AddVar(() => startInfo.FileName);
            this.AddVar(() => startInfo.Arguments);
            this.AddVar(() => startInfo.WorkingDirectory);
        }
    }
}

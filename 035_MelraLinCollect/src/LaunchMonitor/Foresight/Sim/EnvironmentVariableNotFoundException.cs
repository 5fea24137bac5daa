/*
 * Signals an unset environment variable; the message stays fixed and the variable's name is handed
 * to the AddVar extension instead.
 */
using System;
using MelraLin.Utils.Extensions;

namespace MelraLin.Collect.LaunchMonitor.Foresight.Sim
{
    internal class EnvironmentVariableNotFoundException : Exception
    {
        public EnvironmentVariableNotFoundException(string environmentVariable) : base("Environment variable not set")
        {
            this.AddVar(() => environmentVariable);
        }
    }
}

/*
 * Runs a delegate directly on the calling thread with the given arguments, skipping the call when
 * args is null.
 */
using System;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;

namespace MelraLin.Collect.GaldaRioNew;

internal sealed class DefaultDispatcher : IDispatcher
{
    public void Invoke(Delegate method, params object[] args)
    {
        if (args != null)
            method?.DynamicInvoke(args);
    }
}

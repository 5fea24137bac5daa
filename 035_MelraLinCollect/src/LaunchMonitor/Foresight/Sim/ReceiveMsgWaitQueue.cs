/*
 * Names a first-in, first-out queue of ForesightData with no added members.
 */
using System.Collections.Generic;

namespace MelraLin.Collect.LaunchMonitor.Foresight.Sim
{
    public class ReceiveMsgWaitQueue : Queue<ForesightData>
    {

    }
}

/*
 * Names the frame a time is measured in: root, parent or self.
 */
using MelraLin.Utils.Rx;
using System.Reactive.Subjects;

namespace MelraLin.TimeLine
{
    public enum TimeDomain
    {
        RelativeToRoot,
        RelativeToParent,
        RelativeToSelf
    }
}

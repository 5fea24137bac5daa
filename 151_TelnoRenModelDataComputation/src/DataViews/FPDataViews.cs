/*
 * Flags that select which force-plate views to compute; each view is one bit, and All combines the
 * four.
 */
using System;

namespace TelnoRen.Model.DataComputation.DataViews
{
    [Flags]
    public enum FPDataViews
    {
        Ignore = 0,
        Channels = (1 << 0),
        CentreOfGravity = (1 << 1),
        AngularMomentum = (1 << 2),
        SpinKick = (1 << 3),
        All = Channels | CentreOfGravity | AngularMomentum | SpinKick
    }
}

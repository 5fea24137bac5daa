/*
 * Names three key points, with implicit values 0, 1 and 2 in declaration order.
 */
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Common
{
    public enum KeyPointTypes
    {
        StartOfTakeAway,
        TBS,
        Impact
    }
}

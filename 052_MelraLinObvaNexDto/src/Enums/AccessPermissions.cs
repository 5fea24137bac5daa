/*
 * Combinable access-right bits; Share is Read | List, so its value is 9.
 */
using System;

namespace MelraLin.ObvaNex.Dto.Enums
{
    [Flags]
    public enum AccessPermissions
    {
        None = 0x0,
        Read = 0x1,
        Write = 0x2,
        Delete = 0x4,
        List = 0x8,

        Share = Read | List,
    }
}

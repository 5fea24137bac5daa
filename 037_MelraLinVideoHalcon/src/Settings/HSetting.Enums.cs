/*
 * GetKindEnum classifies settings. HSettingAccess is a bit flag set in which RW combines Read and
 * Write, giving 3.
 */
using System;

namespace MelraLin.Video.Halcon.Settings;

public enum GetKindEnum
{
    No,
    Dynamic,
    PreDefined,
    Status
}

[Flags]
public enum HSettingAccess
{
    None = 0,
    Read = 1 << 0,
    Write = 1 << 1,
    Unknown = 1 << 2,
    RO = Read,
    WO = Write,
    RW = Read | Write
}

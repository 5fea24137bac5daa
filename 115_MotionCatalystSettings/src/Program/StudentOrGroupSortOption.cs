/*
 * Two sort keys; FirstName, value 0, is the default.
 */
using System;

namespace MotionCatalyst.Settings.Program;

[Serializable]
public enum StudentOrGroupSortOption
{
    FirstName,
    
    LastName,
}

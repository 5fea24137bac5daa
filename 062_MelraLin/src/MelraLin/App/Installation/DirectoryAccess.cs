/*
 * Grants the Everyone group full control of a directory, inherited by its subfolders and files.
 * Nothing is added when an explicit rule for Everyone already carries all full-control bits. Any
 * exception is swallowed, so the call never throws to its caller.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace MelraLin.App.Installation;
public static class DirectoryAccess
{
    public static void SetEveryoneFullControlAccess(DirectoryInfo directory)
    {
        try
        {
            var dirSec = directory.GetAccessControl();
            if (CheckFullControlAccessAssigned(dirSec))
                return;
            dirSec.AddAccessRule(new FileSystemAccessRule(SidEveryone, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None,
                AccessControlType.Allow));
            directory.SetAccessControl(dirSec);
        }
        catch
        {
        }    
    }    
    private static readonly SecurityIdentifier SidEveryone = new(WellKnownSidType.WorldSid, null);
    private static bool CheckFullControlAccessAssigned(DirectorySecurity accessControl)
    {
        const int FullControl = 0x1F01FF;
        // Only explicit rules are read, with identities as SIDs so they can be compared against
        // the Everyone SID string. The mask test needs every FullControl bit set, so a Modify-only
        // rule does not count.
        foreach (FileSystemAccessRule accessRule in accessControl.GetAccessRules(true, false, typeof(SecurityIdentifier)))
        {
            if (accessRule.IdentityReference.Value.Equals(SidEveryone.ToString(),
                StringComparison.OrdinalIgnoreCase) && ((FullControl & (int)accessRule.FileSystemRights) == FullControl))
                return true;
        }
        return false;
    }
}

using System;

/// <summary>
/// Source of the integrity key that the hidden string table folds into its seed. The key
/// belongs to the protected build and is not reproduced here.
/// </summary>
internal static class IntegrityCheck
{
    internal static long GetIntegrityKey()
    {
        throw new NotSupportedException("The hidden string table of this assembly is not available.");
    }
}

/*
 * Runs a native write and, the first time that write returns LockedNodeError, calls the recovery
 * action and repeats the write once.
 */
using System;

namespace MelraLin.Video.MVS;

internal sealed class LockedNodeRecovery
{
    internal const int LockedNodeError = unchecked((int)0x80000106);

    private readonly Action _recoverStream;
    private bool _recovered;

    public LockedNodeRecovery(Action recoverStream)
    {
        _recoverStream = recoverStream ?? throw new ArgumentNullException(nameof(recoverStream));
    }

    public bool Recovered => _recovered;

    public int Write(Func<int> write)
    {
        ArgumentNullException.ThrowIfNull(write);

        var result = write();
        // _recovered is set before the recovery action runs, so even a throwing action allows no
        // later retries.
        if (result != LockedNodeError || _recovered)
        {
            return result;
        }

        _recovered = true;
        _recoverStream();
        return write();
    }
}

/*
 * Signals an expected failure to export one take. Take 42 gives "Export of take #42 failed.", and
 * the id and the cause are kept.
 */
using System;
using MelraLin.MotionCatalyst.Contexts.Exceptions;

namespace TelnoRen.Model.DatabaseTools;

public sealed class TakeExportFailedException : Exception, IExpectedOperationException
{
    public TakeExportFailedException(int takeId, Exception? innerException)
        : base($"Export of take #{takeId} failed.", innerException)
    {
        TakeId = takeId;
    }

    public int TakeId { get; }
}

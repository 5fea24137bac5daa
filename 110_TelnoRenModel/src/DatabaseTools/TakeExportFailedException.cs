using System;
using MelraLin.MotionCatalyst.Contexts.Exceptions;

namespace TelnoRen.Model.DatabaseTools;

/// <summary>
/// An expected failure of a take export, identified by take id.
/// </summary>
public sealed class TakeExportFailedException : Exception, IExpectedOperationException
{
    public int TakeId { get; }
}

/*
 * Exception type for analysis failures, built either from a message alone or from a message plus
 * the inner exception that caused it.
 */
using System;

namespace TelnoRen.Model.Interfaces.Analysis;

public sealed class AnalysisException : MelraLin.MotionCatalyst.DomainModel.BaseCustomException
{
    public AnalysisException(string message)
        : base(message)
    {
    }

    public AnalysisException(string message, Exception e)
        : base(message, e)
    {
    }

    public override string Prefix => "";
}

/*
 * Defines an exception that carries only a message from the caller, which its one constructor
 * hands unchanged to Exception.
 */
using System;

namespace MotionCatalyst.Logging;

public sealed class LogNotInitializedException : Exception
{
    /*
     * * * * * * * * * * * * * * * * * * * *
     *
     * Public Constructors
     *
     * * * * * * * * * * * * * * * * * * * *
     */

    public LogNotInitializedException(string message)
    : base(message)
    {
    }
}

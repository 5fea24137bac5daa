/*
 * Exception for migration step failures that carries only a message.
 */
using System;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

public sealed class MigrationStepException : Exception
{
    public MigrationStepException(string message)
        : base(message)
    {
    }
}

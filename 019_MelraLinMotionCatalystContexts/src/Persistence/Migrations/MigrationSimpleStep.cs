/*
 * Migration step whose whole script is one fixed SQL non-query string, run inside the transaction
 * and vacuum handling of MigrationStepBase.
 */
using System;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal class MigrationSimpleStep : MigrationStepBase
{
    private readonly string _nonQuerySqlStatements;

    /// <summary>
    /// Subclasses supply the SQL and FromVersion; this overload also sets the estimate used for
    /// progress.
    /// </summary>
    protected MigrationSimpleStep(NativeDB db, int fromVersion, string nonQuerySqlStatements, TimeSpan estimatedDuration)
        : base(db, fromVersion, estimatedDuration)
    {
        _nonQuerySqlStatements = nonQuerySqlStatements;
    }

    protected MigrationSimpleStep(NativeDB db, int fromVersion, string nonQuerySqlStatements)
        : base(db, fromVersion)
    {
        _nonQuerySqlStatements = nonQuerySqlStatements;
    }

    protected override void MigrationScript()
    {
        DB.ExecuteNonQuery(_nonQuerySqlStatements);
    }
}

/*
 * Declares three delegate types for migration notices: a start with the from and to versions and a
 * total time estimate, per-step progress updates, and a failure with a message.
 */
using System;

namespace TelnoRen.Model.Persistence.DB.Migration
{
    public delegate void MigrationUpdatedHandler(int stepCurrentVersion,
                                                 TimeSpan estRemainingTimeOfStep, double substepProgress);
    public delegate void MigrationStartedHandler(int migrationFromVersion, int migrationToVersion, 
                                                 TimeSpan totalTimeEstimate);
    public delegate void MigrationFailedHandler(int currentVersion, int toVersion, string message);
}

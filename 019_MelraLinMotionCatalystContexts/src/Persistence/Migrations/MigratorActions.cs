/*
 * Callback signatures for migration progress: start with the version range and total time
 * estimate, per-step updates with remaining time and substep progress, and failure with a message.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

public delegate void MigrationStartedHandler(int migrationFromVersion, int migrationToVersion, TimeSpan totalTimeEstimate);
public delegate void MigrationUpdatedHandler(int stepCurrentVersion, TimeSpan estRemainingTimeOfStep, double substepProgress);
public delegate void MigrationFailedHandler(int currentVersion, int toVersion, string message);

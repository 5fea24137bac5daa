/*
 * Upgrades a stored database one schema version at a time. GetMigrationSteps finds the step
 * classes by reflection and builds each one with the database. MigrateDatabase indexes the steps
 * by their starting version and runs them as a chain, with each step reporting the version it
 * reached. Listeners see MigrationStarted, then for each step a start event, progress updates and
 * a completion event, and finally MigrationCompleted or MigrationFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.Persistence.DB.Migration.Steps;
using TelnoRen.Model.Persistence.DB.NativeSQL;
using TelnoRen.Common.Exceptions;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.Model.Persistence.DB.Migration
{
    public class MigrationManager
    {
        #region Constant definitions
        /// <summary>
        /// The highest version this manager will migrate to.
        /// </summary>
        private const int KNOWN_DATABASE_VERSION = 27;
        #endregion
        #region Events

        /// <summary>
        /// Event with migration start parameters.
        /// </summary>
        public event MigrationStartedHandler MigrationStarted;

        /// <summary>
        /// Event triggered for each update step.
        /// </summary>
        public event MigrationUpdatedHandler MigrationStepStarted;

        /// <summary>
        /// Forwarded from a running step's ProgressUpdated, with the step's current version,
        /// estimated time remaining and progress.
        /// </summary>
        public event MigrationUpdatedHandler MigrationStepUpdated;

        public event MigrationUpdatedHandler MigrationStepCompleted;

        public event MigrationUpdatedHandler MigrationCompleted;

        public event MigrationFailedHandler MigrationFailed;
        #endregion

        
        /// <summary>
        /// Migrate the version database into a version supported.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="fromVersion"></param>
        /// <param name="toVersion"></param>
        public void MigrateDatabase(NativeDB db, int fromVersion, int toVersion)
        {
            // Rejects a target beyond the known version before any step is built or any event
            // fires.
            if (toVersion > KNOWN_DATABASE_VERSION)
            {
                throw new MigrationFailedException(fromVersion, string.Format("Unable to update database from version {0} to version {1}, MigrationManager cannot migrate to that version", fromVersion, toVersion));
            }

            // Indexed by FromVersion. If two step classes share a FromVersion, the one met later
            // in the enumeration replaces the earlier one.
            IEnumerable<MigrationStepBase> steps = GetMigrationSteps(db, fromVersion);
            var reflectionResults = new Dictionary<int, MigrationStepBase>();
            foreach (var step in steps)
            {
                reflectionResults[step.FromVersion] = step;
            }
            
            if (MigrationStarted != null)
            {
                MigrationStarted.Invoke(fromVersion, toVersion);
            }

            MigrationStepBase migrationStep;



            // i holds the current version, and each step's Migrate writes the version it reached
            // back into i. With fromVersion 24 and toVersion 27, the steps keyed 24, 25 and 26 run
            // in turn when each advances by one. If toVersion is not above fromVersion, no step
            // runs and only MigrationCompleted fires.
            int i = fromVersion;
            while (i < toVersion)
            {
                try
                {
                    FireMigrationStepStarted(i, TimeSpanExtensions.s(0));
                    // A gap in the chain is reported as a failure, which the catch below turns
                    // into MigrationFailed.
                    if (!reflectionResults.ContainsKey(i))
                    {
                        throw new MigrationFailedException(i, string.Format("Could not find migration class for step {0} to {1}.", i, toVersion));
                    }
                    migrationStep = reflectionResults[i];

                    if (migrationStep == null)
                    {
                        throw new MigrationFailedException(i, "No implementation found for DB version " + i + ".");
                    }

                    // The handler is attached only while this step runs, so the step's progress is
                    // forwarded and the handler is released afterwards.
                    migrationStep.ProgressUpdated += migrationStep_ProgressUpdated;

                    bool succeeded = migrationStep.Migrate(out i);

                    migrationStep.ProgressUpdated -= migrationStep_ProgressUpdated;


                    // The message uses i as Migrate left it, which may already differ from the
                    // version the step began at.
                    if (!succeeded)
                    {
                        string message = string.Format("Could not update from version {0} to {1}. Reason: {2}", i, toVersion, migrationStep.ErrorMessage);
                        throw new MigrationFailedException(i, message);
                    }

                    FireMigrationStepCompleted(i, TimeSpanExtensions.s(0));
                }
                catch (Exception ex)
                {
                    // Every exception from the step ends here, including the
                    // MigrationFailedException thrown above. Listeners get MigrationFailed with
                    // the version reached, the error is logged, and it is rethrown wrapped, which
                    // stops the chain.
                    string msg = string.Format("Database migration failed: Unable to migrate database from version {0} to version {1}.", fromVersion, toVersion);
                    FireMigrationFailed(i, toVersion, msg);
                    Log.Model.Error(msg + " " + ex);
                    throw new MigrationFailedException(i, msg, ex);
                }
            }

            FireMigrationCompleted(i, TimeSpanExtensions.s(0));
        }


        /// <summary>
        /// Fetches the migration steps from the executing assembly.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="currVersion"></param>
        /// <returns></returns>
        private IEnumerable<MigrationStepBase> GetMigrationSteps(NativeDB db, int currVersion)
        {
            // Unanchored, so it matches any class name that contains MigrationStep followed by
            // optional digits and then To, for example MigrationStep24To25.
            var regex = new System.Text.RegularExpressions.Regex(@"MigrationStep\d*To\d*");
            var migrationSteps = new List<MigrationStepBase>();



            MigrationStepBase oneStep;
            foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (!t.IsClass || !t.IsSubclassOf(typeof(MigrationStepBase)) || !regex.IsMatch(t.Name)) continue;
                // Each step class needs a public constructor taking the NativeDB, because
                // Activator.CreateInstance passes db to it.
                oneStep = (MigrationStepBase)Activator.CreateInstance(t, db);
                migrationSteps.Add(oneStep);
            }


            // An empty result throws here, before MigrationStarted fires.
            if (migrationSteps.Count == 0)
            {
                throw new MigrationFailedException(currVersion, "No migration steps found by reflection. Have the names changed? Expected class names with format MigrationStepXToX with X as numbers.");
            }

            return migrationSteps;

        }


        /// <summary>
        /// In progress feedback from the individual steps.
        /// </summary>
        /// <param name="step"></param>
        void migrationStep_ProgressUpdated(MigrationStepBase step)
        {
            // Waits 100 ms on the thread that raised the update before forwarding it, so each
            // update slows the step by that much.
            Thread.Sleep(100); //Just to be sure that feedback is client updated quick enough

            if (MigrationStepUpdated != null)
            {
                MigrationStepUpdated.Invoke(step.CurrentVersion, step.EstimatedTimeRemaining, step.Progress);
            }

        }

        /// <summary>
        /// The start and completion events report fixed progress: 0.0 when a step begins, and 1.0
        /// when a step or the whole migration ends.
        /// </summary>
        private void FireMigrationStepStarted(int currVersion, TimeSpan estRemainingTimeOfStep)
        {
            if (MigrationStepStarted != null)
            {
                MigrationStepStarted.Invoke(currVersion, estRemainingTimeOfStep, 0.0);
            }
        }

        private void FireMigrationCompleted(int currVersion, TimeSpan estRemainingTimeOfStep)
        {
            if (MigrationCompleted != null)
            {
                MigrationCompleted.Invoke(currVersion, estRemainingTimeOfStep, 1.0);
            }
        }

        private void FireMigrationStepCompleted(int currVersion, TimeSpan estRemainingTimeOfStep)
        {
            if (MigrationStepCompleted != null)
            {
                MigrationStepCompleted.Invoke(currVersion, estRemainingTimeOfStep, 1.0);
            }
        }

        private void FireMigrationFailed(int currVersion, int toVersion, string message)
        {
            if (MigrationFailed != null)
            {
                MigrationFailed.Invoke(currVersion, toVersion, message);
            }
        }
    }
}

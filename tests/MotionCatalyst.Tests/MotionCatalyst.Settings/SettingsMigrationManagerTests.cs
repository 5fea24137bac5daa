/*
 * Runs SettingsMigrationManager on settings in a temporary folder or held in memory, and records
 * its events as strings so that one assertion can compare the whole sequence of started, step,
 * done, failed and completed. The tests cover a full pass from version 2 to the current version
 * with backups, a pass with nothing to do, and a pass that stops at a failing step. For the
 * failing case ManagerWithSteps replaces the step list through GetMigrationSteps.
 */
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Migration;
using MotionCatalyst.Settings.Migration.Steps;
using MotionCatalyst.Settings.Program;
using Xunit;

namespace MotionCatalyst.Tests.Settings
{
    /// <summary>
    /// SettingsMigrationManager: runs the steps above the stored version in order, backs the files
    /// up first, records the new version only after every step has run.
    /// </summary>
    public sealed class SettingsMigrationManagerTests : IDisposable
    {
        private readonly SettingsTestDirectory _dir = new();

        public void Dispose() => _dir.Dispose();

        /// <summary>
        /// Handlers are attached before MigrateSettingsAsync runs, so the list holds every event of
        /// the pass in the order it was raised.
        /// </summary>
        private static List<string> Record(SettingsMigrationManager manager)
        {
            var events = new List<string>();
            manager.MigrationStarted += (from, to, _) => events.Add($"started {from}->{to}");
            manager.MigrationStepStarted += (version, _) => events.Add($"step {version}");
            manager.MigrationStepCompleted += (version, _) => events.Add($"done {version}");
            manager.MigrationFailed += (version, _) => events.Add($"failed {version}");
            manager.MigrationCompleted += version => events.Add($"completed {version}");
            return events;
        }

        [Fact]
        public void The_current_version_is_the_highest_step_class()
        {
            // When a step class is added this number moves, and so must the loop bound and the
            // expected "started" and "completed" entries in the tests below.
            Assert.Equal(10, SettingsMigrationManager.CurrentSettingsVersion);
        }

        [Fact]
        public async Task An_old_settings_folder_is_backed_up_migrated_step_by_step_and_stamped_with_the_current_version()
        {
            var model = new SettingsModel(_dir.Directory, throwOnFailure: true);
            // Stores version 2 and turns UseAxioForce off before the pass; step 5 is expected to
            // turn it on, while the backup is expected to keep both old values.
            model.General.UpdateAndSaveIfNeeded(g => g.LastAppliedSettingsMigrationVersion, 2);
            model.General.UpdateAndSaveIfNeeded(g => g.UseAxioForce, false);
            var manager = new SettingsMigrationManager(model);
            var events = Record(manager);

            await manager.MigrateSettingsAsync();

            // Steps 3 to 10 each raise step and done, between one started and one completed event;
            // steps 1 and 2 do not run because the stored version is already 2.
            var expected = new List<string> { "started 2->10" };
            for (var version = 3; version <= 10; version++)
            {
                expected.Add($"step {version}");
                expected.Add($"done {version}");
            }
            expected.Add("completed 10");
            Assert.Equal(expected, events);

            // Every settings file was copied before the steps changed any of them.
            var backups = _dir.Directory.GetFiles("*.xml.bak.*");
            // The test expects 15 backups, one per settings file in the folder.
            Assert.Equal(15, backups.Length);
            // Exactly one backup of GeneralSettings.xml is expected; loading it shows the values
            // from before any step ran.
            var generalBackup = GeneralSettings.Load(Assert.Single(backups, f => f.Name.StartsWith("GeneralSettings.xml.bak.")).FullName, throwOnFailure: true);
            Assert.Equal(2, generalBackup.LastAppliedSettingsMigrationVersion);
            Assert.False(generalBackup.UseAxioForce);

            // A fresh model loaded from disk, so the assertions see what the pass saved and not
            // only what it changed in memory.
            var reloaded = new SettingsModel(_dir.Directory, throwOnFailure: true);
            Assert.Equal(10, reloaded.General.LastAppliedSettingsMigrationVersion);
            Assert.True(reloaded.General.UseAxioForce);          // step 5
            Assert.Single(reloaded.Station.Stations);            // step 6
            Assert.True(reloaded.Station.LegacyStationPositionsSeeded);
        }

        [Fact]
        public async Task Settings_at_the_current_version_run_no_step_and_write_no_backup()
        {
            var model = new SettingsModel(_dir.Directory, throwOnFailure: true);
            // The stored version equals the current one, so no step is expected to run.
            model.General.UpdateAndSaveIfNeeded(g => g.LastAppliedSettingsMigrationVersion, SettingsMigrationManager.CurrentSettingsVersion);
            model.General.UpdateAndSaveIfNeeded(g => g.UseAxioForce, false);
            var manager = new SettingsMigrationManager(model);
            var events = Record(manager);

            await manager.MigrateSettingsAsync();

            Assert.Empty(events);
            Assert.Empty(_dir.Directory.GetFiles("*.bak.*"));
            // UseAxioForce is still off, which shows that step 5 did not run.
            Assert.False(model.General.UseAxioForce);
            // The catch-up still runs on every start.
            Assert.True(model.Station.LegacyStationPositionsSeeded);
        }

        [Fact]
        public async Task A_failing_step_stops_the_pass_and_leaves_the_version_for_a_retry()
        {
            // An in-memory model starts at version 0, as the expected "started 0->10" event shows.
            var model = new SettingsModel();
            model.General.UseAxioForce = false;
            model.General.ForceVectors.ShowForceVectorsLive = false;
#pragma warning disable CS0618
            // The obsolete ShowForceVectors flag is on and the live flag off, so step 3's effect
            // can be seen in ShowForceVectorsLive afterwards.
            model.General.ForceVectors.ShowForceVectors = true;
#pragma warning restore CS0618
            // Only steps 3, 4 and 5 are given, the local failing class taking step 4's place; the
            // expected started event still names 10 as the target, not the highest step given.
            var manager = new ManagerWithSteps(model, new SettingsMigrationStepTo3(), new SettingsMigrationStepTo4(), new SettingsMigrationStepTo5());
            var events = Record(manager);

            // The step's exception is expected wrapped in SettingsMigrationException, with the
            // failing version and the original exception as InnerException.
            var error = await Assert.ThrowsAsync<SettingsMigrationException>(manager.MigrateSettingsAsync);

            Assert.Equal(4, error.Version);
            Assert.Equal("broken", error.InnerException.Message);
            Assert.Equal(new[] { "started 0->10", "step 3", "done 3", "step 4", "failed 4" }, events);
            Assert.True(model.General.ForceVectors.ShowForceVectorsLive);  // step 3 ran
            Assert.False(model.General.UseAxioForce);                      // step 5 did not
            // The version stays 0 although step 3 completed, so the next pass starts again from
            // step 3.
            Assert.Equal(0, model.General.LastAppliedSettingsMigrationVersion);
        }

        /// <summary>A step 4 that fails, in place of the real one.</summary>
        private sealed class SettingsMigrationStepTo4 : SettingsMigrationStep
        {
            /// <summary>
            /// Throws on every run; the To4 at the end of the class name is what gives this class
            /// version 4.
            /// </summary>
            protected override void Execute(ISettingsModel settingsModel) => throw new InvalidOperationException("broken");
        }

        /// <summary>
        /// Passes the model to the base unchanged and replaces only the list of steps.
        /// </summary>
        private sealed class ManagerWithSteps(ISettingsModel model, params SettingsMigrationStep[] steps) : SettingsMigrationManager(model)
        {
            // Handed over out of order: the manager sorts them.
            protected override List<SettingsMigrationStep> GetMigrationSteps() => steps.Reverse().ToList();
        }
    }
}

/*
 * Finds the migration step classes in the executing assembly by reflection, builds an Autofac
 * container that creates them with the database and application paths, and runs them one after
 * another on a background task. The run goes from the starting version up to the target version.
 * Steps are looked up by their FromVersion, and the version each step reports from Migrate selects
 * the next step. Progress, start, completion and failure are passed to subscribers through events;
 * any exception a subscriber throws is logged and swallowed. DatabaseVersion is the highest number
 * found in the step class names.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using Autofac;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Persistence.DB.Migration.Helpers;
using TelnoRen.Model.Persistence.DB.Migration.Steps;
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration
{
	public sealed partial class MigrationManager
	{
		private readonly IApplicationPaths _applicationPaths;

		public MigrationManager(IApplicationPaths applicationPaths)
		{
			_applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
		}

		public event MigrationUpdatedHandler MigrationCompleted;
		public event MigrationFailedHandler MigrationFailed;
		public event MigrationStartedHandler MigrationStarted;
		public event MigrationUpdatedHandler MigrationStepCompleted;
		public event MigrationUpdatedHandler MigrationStepStarted;
		public event MigrationUpdatedHandler MigrationStepUpdated;

		/// <summary>
		/// Discovery, the version check and MigrationStarted all run on the caller's thread, so
		/// their exceptions are thrown directly. The step loop and the later events run on a
		/// thread-pool thread, and a step failure faults the returned task instead.
		/// </summary>
		public Task MigrateDatabaseAsync(NativeDB db, int fromVersion, int toVersion)
		{
			var migrationStepTypes = GetMigrationStepTypes();
			var context = GetMigrationStepsContainer(db, migrationStepTypes);
			var migrationSteps = GetMigrationSteps(context, migrationStepTypes)
				.ToList();

			// Sanity check.
			int dbVersionInSteps = migrationSteps.Max((MigrationStepBase step) => step.ToVersion);
			// The highest ToVersion among the discovered steps must equal toVersion exactly. For
			// example, if the newest step is MigrationStepTo07 (from 6), dbVersionInSteps is 7 and
			// toVersion must be 7.
			if (dbVersionInSteps != toVersion)
			{
				throw new MigrationManagerException($"Mismatch between DB version in migration steps (v{dbVersionInSteps}) and hard coded DB version (v{toVersion}). Most likely a migration step is missing or the hard coded version was not bumped. Should never occur in a production build.");
			}

			if (toVersion > dbVersionInSteps)
			{
				throw new MigrationFailedException(fromVersion, $"Unable to update database from version {fromVersion} to version {toVersion}, Only have migration steps for up to version {dbVersionInSteps}.", null);
			}

			// Keyed by FromVersion; if two steps share a FromVersion, the one later in the list
			// replaces the earlier one.
			Dictionary<int, MigrationStepBase> stepToMigration = new Dictionary<int, MigrationStepBase>();
			foreach (var step in migrationSteps) {
				stepToMigration[step.FromVersion] = step;
			}

			// The estimate adds up every discovered step, not only those between fromVersion and
			// toVersion; three steps at the default 500 ms give 1.5 s.
			MigrationStarted?.Invoke(fromVersion, toVersion, TimeSpan.FromSeconds(migrationSteps.Sum((MigrationStepBase s) => s.EstimatedDuration.TotalSeconds)));

			// The lambda captures this variable, and each step's Migrate writes the reached
			// version back into it through the out parameter.
			int currentVersion = fromVersion;
			return Task.Run(() => {
				// If fromVersion is already at or above toVersion, no step runs but
				// MigrationCompleted is still raised.
				while (currentVersion < toVersion) {
					try {
						FireMigrationStepStarted(currentVersion, TimeSpan.Zero);
						// A gap in the chain, meaning no step starts at the current version, stops
						// the migration here.
						if (!stepToMigration.TryGetValue(currentVersion, out MigrationStepBase migrationStep))
						{
							throw new MigrationFailedException(currentVersion, $"Could not find migration class for step {currentVersion} to {toVersion}." , null);
						}
						if (migrationStep == null) {
							throw new MigrationFailedException(currentVersion, $"No implementation found for DB version " + currentVersion + ".", null);
						}
						try
						{
							// The progress handler is attached only while this step runs, and the
							// finally detaches it even when Migrate throws.
							migrationStep.ProgressUpdated += MigrationStepProgressUpdated;
							// On failure Migrate sets currentVersion back to the step's
							// FromVersion before rethrowing, so the failure reports the version
							// where the database stayed.
							migrationStep.Migrate(out currentVersion);
						}
						finally
						{
							migrationStep.ProgressUpdated -= MigrationStepProgressUpdated;
						}
						FireMigrationStepCompleted(currentVersion, TimeSpan.Zero);
					} catch (Exception e) {
						string error = $"Failed to migrate database from version {fromVersion} to {toVersion}.";
						FireMigrationFailed(currentVersion, toVersion, error);
						Log.Model.Error(e, error);
						throw new MigrationFailedException(currentVersion, error, e);
					}
				}
				// Only reached after every step in the range has succeeded.
				FireMigrationCompleted(currentVersion, TimeSpan.Zero);

				foreach (var migrationStep in migrationSteps)
				{
					migrationStep.Dispose();
				}
				context.Dispose();
			});
		}




		/// <summary>
		/// Takes the number after "MigrationStepTo" in each class name, so MigrationStepTo07 gives
		/// 7, and returns the largest. Because this runs during type initialisation, finding no
		/// step types surfaces as a type initialisation failure.
		/// </summary>
		private static int GetDatabaseVersionFromMigrationSteps()
		{
			return GetMigrationStepTypes().Select(t => {
				var m = MigrationStepClassNameRegex.Match(t.Name);
				if (!m.Success) return -1;
				return int.Parse(m.Groups[1].Value);
			}).Max();
		}


		private static List<MigrationStepBase> GetMigrationSteps(IComponentContext context,
			IEnumerable<Type> migrationStepTypes)
		{
			var migrationSteps = migrationStepTypes.Select(type => context.Resolve(type)).Cast<MigrationStepBase>().ToList();
			if (migrationSteps.Count == 0)
			{
				throw new MigrationFailedException(-1, "No migration steps found by reflection. Have the names changed? Expected class names with format MigrationStepXToX with X as numbers.", null);
			}
			return migrationSteps;
		}

		/// <summary>
		/// The match is not anchored, so any name containing "MigrationStepTo" followed by digits
		/// qualifies; MigrationSimpleStep has no such part and is left out. The order is not
		/// sorted, which is fine because steps are picked by FromVersion.
		/// </summary>
		private static List<Type> GetMigrationStepTypes()
		{
			var searchTerm = MigrationStepClassNameRegex;
			var unsortedMigrationSteps = Assembly.GetExecutingAssembly().GetTypes()
				.Where(type => type.IsClass && type.IsSubclassOf(typeof(MigrationStepBase)))
				.Where(type => searchTerm.IsMatch(type.Name));

			var migrationSteps = unsortedMigrationSteps as IList<Type> ?? unsortedMigrationSteps.ToList();
			if (!migrationSteps.Any()) throw new TypeLoadException("Did not find any migration step types. Executing assembly is " + Assembly.GetExecutingAssembly().Location + ", while calling assembly is " + Assembly.GetCallingAssembly().Location);

			return migrationSteps.ToList();
		}

		/// <summary>
		/// Steps are registered as themselves so Resolve(type) can create them. The database and
		/// paths are externally owned, so disposing the container leaves the caller's instances
		/// alone.
		/// </summary>
		private IContainer GetMigrationStepsContainer(NativeDB db, IEnumerable<Type> migrationStepTypes)
		{
			var containerBuilder = new ContainerBuilder();

			containerBuilder.RegisterTypes(migrationStepTypes.ToArray()).AsSelf();

			containerBuilder.RegisterType<MigrationStep33Service>().AsSelf().AsImplementedInterfaces();

			containerBuilder.Register((_) => _applicationPaths).AsSelf().AsImplementedInterfaces().ExternallyOwned();
			
			containerBuilder.Register((_) => db).AsSelf().AsImplementedInterfaces().ExternallyOwned();

			return containerBuilder.Build();
		}


		#region Events from internal class

		/// <summary>
		/// Called from the step's timer thread as well as from the migration thread, so subscribers
		/// must expect calls from more than one thread.
		/// </summary>
		private void MigrationStepProgressUpdated(MigrationStepBase step)
		{
			try
			{
				MigrationStepUpdated?.Invoke(step.CurrentVersion, step.EstimatedTimeRemaining, step.Progress);
			}
			catch (Exception ex)
			{
				Log.Model.Error(ex, "Error in event handler.");
			}
		}


		#endregion


		#region Events, sent to handlers

		/// <summary>
		/// Each Fire method catches subscriber exceptions so that a faulty handler cannot abort or
		/// mask the migration itself.
		/// </summary>
		private void FireMigrationCompleted(int currentVersion, TimeSpan estRemainingTimeOfStep)
		{
			try
			{
				MigrationCompleted?.Invoke(currentVersion, estRemainingTimeOfStep, 1.0);
			}
			catch (Exception ex)
			{
				Log.Model.Error(ex, "Error in event handler.");
			}
		}

		private void FireMigrationFailed(int currentVersion, int toVersion, string message)
		{
			try
			{
				MigrationFailed?.Invoke(currentVersion, toVersion, message);
			}
			catch (Exception ex)
			{
				Log.Model.Error(ex, "Error in event handler.");
			}
		}

		private void FireMigrationStepCompleted(int currentVersion, TimeSpan estRemainingTimeOfStep)
		{
			try
			{
				MigrationStepCompleted?.Invoke(currentVersion, estRemainingTimeOfStep, 1.0);
			}
			catch (Exception ex)
			{
				Log.Model.Error(ex, "Error in event handler.");
			}
		}

		private void FireMigrationStepStarted(int currentVersion, TimeSpan estRemainingTimeOfStep)
		{
			try
			{
				MigrationStepStarted?.Invoke(currentVersion, estRemainingTimeOfStep, 0.0);
			}
			catch (Exception ex)
			{
				Log.Model.Error(ex, "Error in event handler.");
			}
		}

		#endregion


		#region Static

		/// <summary>
		/// Static initialisers run in the order they appear, so this must stay above
		/// DatabaseVersion, which reads it.
		/// </summary>
		private static readonly Regex MigrationStepClassNameRegex = RegexMigrationStepNumber();
		public static readonly int DatabaseVersion = GetDatabaseVersionFromMigrationSteps();


		/// <summary>
		/// Case-insensitive; group 1 holds the digits, e.g. "MigrationStepTo06" gives "06", which
		/// parses to 6.
		/// </summary>
		[GeneratedRegex(@"MigrationStepTo(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled, "nb-NO")]
		private static partial Regex RegexMigrationStepNumber();

		#endregion

	}



	/// <summary>
	/// Thrown when the newest discovered step does not reach the version the caller asked for.
	/// </summary>
	public sealed class MigrationManagerException : Exception
	{
		public MigrationManagerException(string message) : base(message)
		{
		}
	}
}

using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MotionCatalyst.Logging;
using Microsoft.EntityFrameworkCore;
using TelnoRen.Model.Entities.Golf;

namespace TelnoRen.Model.Persistence
{
    /// <summary>
    /// Provides functionality to seed initial data into the TelnoRen database.
    /// </summary>
    public sealed class DatabaseSeeder : IDatabaseSeeder
    {
        /// <summary>
        /// Determines whether the database needs seeding by checking if the instructors or clubs table is empty.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <returns>True if the database needs seeding, false otherwise.</returns>
        public async Task<bool> NeedsSeedingAsync(IScDbContext context)
        {
            // Both counts are read synchronously. Task.FromResult only wraps values that have
            // already been computed.
            ArgumentNullException.ThrowIfNull(context);

            var hasInstructors = await Task.FromResult(context.Instructors.Any());
            var hasClubs = await Task.FromResult(context.Clubs.Any());

            // Seeding is needed when either table is empty, not only when both are empty.
            return !hasInstructors || !hasClubs;
        }

        /// <summary>
        /// Seeds the database with initial data if needed.
        /// </summary>
        /// <param name="context">The database context.</param>
        public async Task SeedAsync(IScDbContext context)
        {
            ArgumentNullException.ThrowIfNull(context);

            // Exceptions are logged and then rethrown, so callers still see a seeding failure.
            // Instructors already saved by then stay saved.
            try
            {
                Log.Model.Info("Starting database seeding");

                // Instructors are seeded before clubs, so a failure while loading clubs leaves the
                // instructor in place.
                SeedInstructors(context);
                SeedClubs(context);

                Log.Model.Info("Database seeding completed successfully");
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Failed to seed database");
                throw;
            }

            await Task.CompletedTask;
        }

        private static void SeedInstructors(IScDbContext context)
        {
            // Checked again here, so running SeedAsync twice adds no second default instructor.
            if (!context.Instructors.Any())
            {
                var defaultInstructor = Instructor.GetDefaultInstructor(true);
                // The default instructor is saved immediately, not together with the clubs.
                context.Instructors.UpsertAndSaveChanges(defaultInstructor);
                Log.Model.Info("Created default instructor");
            }
        }

        private static void SeedClubs(IScDbContext context)
        {
            // Whether existing clubs are skipped or duplicated depends on LoadClubs. This method
            // does no emptiness check of its own.
            ClubExtensions.LoadClubs(context);
        }
    }
}

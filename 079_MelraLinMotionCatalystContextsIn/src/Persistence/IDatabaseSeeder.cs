/*
 * Checks whether a given context needs seed data and fills it.
 */
using System.Threading.Tasks;

namespace MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;

public interface IDatabaseSeeder
{
	Task SeedAsync(IScDbContext context);
	Task<bool> NeedsSeedingAsync(IScDbContext context);
}

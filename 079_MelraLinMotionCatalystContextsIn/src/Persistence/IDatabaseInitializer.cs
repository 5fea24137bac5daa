/*
 * Prepares the database asynchronously before the application uses it.
 */
using System.Threading.Tasks;

namespace MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;

public interface IDatabaseInitializer
{
	Task InitializeAsync();
}

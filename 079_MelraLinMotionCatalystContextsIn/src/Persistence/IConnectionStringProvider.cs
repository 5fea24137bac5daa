namespace MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;

/// <summary>
/// Knows how to find a database connection string.
/// </summary>
public interface IConnectionStringProvider
{
	string GetConnectionString();
	/// <summary>
	/// A null databaseName is allowed, since it is the default value.
	/// </summary>
	string GetTestConnectionString(string databaseName = null);
	string GetInMemoryConnectionString();
}

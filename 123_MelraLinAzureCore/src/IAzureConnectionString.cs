/*
 * Declares one read-only connection string property for implementers to supply.
 */
namespace MelraLin.Azure.Core
{
	public interface IAzureConnectionString
	{
		string ConnectionString { get; }
	}
}

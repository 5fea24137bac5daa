/*
 * Declares a read-only account name and key, which AzureCredentialsHardcoded supplies as
 * constants.
 */
namespace MelraLin.Azure.Core
{
	public interface IAzureCredentials
	{
		string AccountName { get; }
		string AccountKey { get; }
	}
}

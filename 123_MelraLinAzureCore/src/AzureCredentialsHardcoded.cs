/*
 * Implements IAzureCredentials with an account name and key that the constructor sets to fixed
 * constants.
 */
namespace MelraLin.Azure.Core
{
	public class AzureCredentialsHardcoded : IAzureCredentials
	{
		public string AccountName { get; }
		public string AccountKey { get; }

		public AzureCredentialsHardcoded()
		{
			AccountName = "examplestorageaccount";
			AccountKey = "<storage-account-key>";
		}
	}
}

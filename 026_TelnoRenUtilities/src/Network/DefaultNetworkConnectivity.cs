/*
 * Implements INetworkConnectivity by delegating to the static NetworkConnectivity check.
 */
namespace TelnoRen.Utilities.Network;

public sealed class DefaultNetworkConnectivity : INetworkConnectivity
{
	public bool IsConnectedToInternet()
	{
		return NetworkConnectivity.IsConnectedToInternet();
	}
}

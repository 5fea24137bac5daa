/*
 * Reports whether the machine currently has an internet connection.
 */
namespace TelnoRen.Utilities.Network
{
    public interface INetworkConnectivity
    {
        bool IsConnectedToInternet();
    }
}

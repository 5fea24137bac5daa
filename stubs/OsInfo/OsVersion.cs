// Stand-in for OsInfo: the Windows releases a caller compares the running system with, in release order.
namespace OsInfo.Extensions
{
    public enum OsVersion
    {
        WindowsXP,
        WindowsVista,
        Windows7,
        Windows8,
        Windows81,
        Windows10,
    }
}

// Stand-in for OSVersionExt: the operating systems GetOperatingSystem names.
namespace OSVersionExtension
{
    public enum OperatingSystem
    {
        Unknown,
        Windows2000,
        WindowsXP,
        WindowsServer2003,
        WindowsVista,
        WindowsServer2008,
        Windows7,
        WindowsServer2008R2,
        Windows8,
        WindowsServer2012,
        Windows81,
        WindowsServer2012R2,
        Windows10,
        WindowsServer2016,
        WindowsServer2019,
        WindowsServer2022,
        Windows11,
        WindowsServer2025
    }
}

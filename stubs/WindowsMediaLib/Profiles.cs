// Stand-in for WindowsMediaLib (COM interop for the Windows Media Format SDK): profiles and the profile
// manager that loads them. The Windows Media Format runtime is not here, so no object implements them.
namespace WindowsMediaLib
{
    public enum WMVersion
    {
        V4_0 = 0x00040000,
        V7_0 = 0x00070000,
        V8_0 = 0x00080000,
        V9_0 = 0x00090000
    }

    public interface IWMProfile
    {
    }

    public interface IWMProfileManager
    {
    }

    public interface IWMProfileManager2 : IWMProfileManager
    {
        void SetSystemProfileVersion(WMVersion wmvVersion);

        /// <summary>Loads a profile from its XML text.</summary>
        void LoadProfileByData(string pwszProfile, out IWMProfile ppProfile);
    }
}

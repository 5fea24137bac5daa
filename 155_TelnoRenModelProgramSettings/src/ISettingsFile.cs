/*
 * Supplies the folder and file name that SettingsFileHelper combines into a settings path.
 */
namespace TelnoRen.Model.ProgramSettings
{
    public interface ISettingsFile
    {
        string SettingsRootDir { get; }
        string SettingsFileName { get; }
    }
}

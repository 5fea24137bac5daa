/*
 * Zero-set values (started, succeeded or failed) sent through
 * IForcePlateModel.ZeroSetStateChanged.
 */
namespace TelnoRen.Collect.Interfaces.Structures
{
    public enum ZeroSetEvents
    {
        ZeroSetting,
        ZeroSettingOK,
        ZeroSettingFailed
    };
}

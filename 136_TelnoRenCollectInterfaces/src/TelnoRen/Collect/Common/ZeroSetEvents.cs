/*
 * Lists zero-setting states: in progress, succeeded, or failed.
 */
namespace TelnoRen.Collect.Common
{
    public enum ZeroSetEvents
    {
        ZeroSetting          = 0,
        ZeroSettingOK        = 1,
        ZeroSettingFailed    = 2,
    }
}

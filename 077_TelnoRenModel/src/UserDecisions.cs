using System.Threading.Tasks;
using Microsoft.Win32;
using TelnoRen.Installation.Info;

namespace TelnoRen.Model;

/// <summary>
/// "Do not show this message again" choices of the current Windows user, kept under
/// HKEY_CURRENT_USER\SOFTWARE\&lt;manufacturer&gt;\&lt;product&gt;\UserDecisions so they survive restarts.
/// A decision never stored reads as false (the message is shown).
/// </summary>
public sealed class UserDecisions
{
    private const string SkipHighDpiDialogName = "SkipHighDpiDialog";
    private const string SkipLowResolutionDialogName = "SkipLowResolutionDialog";

    private static string KeyPath =>
        $@"SOFTWARE\{ProductInformation.ManufacturerName}\{ProductInformation.ProductName}\UserDecisions";

    public Task<bool> GetSkipHighDpiDialogAsync() => Task.Run(() => Get(SkipHighDpiDialogName));

    public void SetSkipHighDpiDialog(bool skip) => Set(SkipHighDpiDialogName, skip);

    public Task<bool> GetSkipLowResolutionDialogAsync() => Task.Run(() => Get(SkipLowResolutionDialogName));

    public void SetSkipLowResolutionDialog(bool skip) => Set(SkipLowResolutionDialogName, skip);

    private static bool Get(string name)
    {
        using RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath);
        return key?.GetValue(name) is int value && value != 0;
    }

    private static void Set(string name, bool value)
    {
        using RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath);
        key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
    }
}

/*
 * Record equality compares the TakesId array by reference, not by contents.
 */
namespace TelnoRen.Model.Interfaces.Messages
{
    public sealed record ShowExportDataDialogMessage(int[] TakesId);
}

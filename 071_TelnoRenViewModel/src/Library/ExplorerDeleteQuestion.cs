using System.Text;
using TelnoRen.Model.Interfaces.Platform;

namespace TelnoRen.ViewModel.Library
{
    /// <summary>
    /// Localized explorer deletion confirmation prompt (count subject only).
    /// </summary>
    internal static class ExplorerDeleteQuestion
    {
        /// <summary>
        /// A count of exactly 1 uses the singular text; all other counts, including zero, use the
        /// formatted plural text.
        /// </summary>
        public static string For(int count) =>
            count == 1
                ? Loc.Service.GetString("Dialog.Confirm.DeleteSelectedRecordingsOne")
                : Loc.Service.GetFormattedString("Dialog.Confirm.DeleteSelectedRecordingsMany", count);
    }
}

/*
 * Turns auto-import outcomes into toast messages through the injected toast view model. A success
 * shows the file name for three seconds, and a failure shows a warning with the file name and
 * optional error text for five seconds.
 */
using TelnoRen.Model.Interfaces.Import.AutoImport;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Import
{
    /// <summary>
    /// ViewModel implementation of IAutoImportNotificationService.
    /// Shows toast notifications to the user for auto-import events.
    /// </summary>
    public sealed class AutoImportNotificationService : IAutoImportNotificationService
    {
        private readonly IToastVM _toastVM;

        public AutoImportNotificationService(IToastVM toastVM)
        {
            // A missing toast view model fails at construction rather than at the first
            // notification.
            _toastVM = toastVM ?? throw new System.ArgumentNullException(nameof(toastVM));
        }

        /// <inheritdoc />
        public void ShowImportSuccess(string fileName)
        {
            _toastVM.ShowToast(new ToastOptions
            {
                Text = $"Imported: {fileName}",
                Type = ToastType.Success,
                Duration = System.TimeSpan.FromSeconds(3)
            });
        }

        /// <inheritdoc />
        public void ShowImportError(string fileName, string? errorMessage = null)
        {
            // A null or empty error message drops the trailing separator, so "a.csv" with no
            // detail gives "Import failed: a.csv".
            string message = string.IsNullOrEmpty(errorMessage)
                ? $"Import failed: {fileName}"
                : $"Import failed: {fileName} - {errorMessage}";

            _toastVM.ShowToast(new ToastOptions
            {
                Text = message,
                Type = ToastType.Warning,
                Duration = System.TimeSpan.FromSeconds(5)
            });
        }
    }
}

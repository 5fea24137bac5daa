namespace TelnoRen.Model.Interfaces.Import.AutoImport;

/// <summary>
/// Interface for notification service - can be a toast, dialog, or notification
/// </summary>
public interface IAutoImportNotificationService
{
	/// <summary>
	/// Shows a success message for imported file
	/// </summary>
	/// <param name="fileName">Name of the imported file</param>
	void ShowImportSuccess(string fileName);

	/// <summary>
	/// Shows an error message for failed import
	/// </summary>
	/// <param name="fileName">Name of the file that failed to import</param>
	/// <param name="errorMessage">Optional error message</param>
	void ShowImportError(string fileName, string? errorMessage = null);
}

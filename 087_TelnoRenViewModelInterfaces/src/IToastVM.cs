/*
 * Shows toasts from options or plain text, and raises an event for the view.
 */
namespace TelnoRen.ViewModel.Interfaces;

public interface IToastVM
{
    void ShowToast(ToastOptions options);
    void ShowToast(string text);
    event Action<ToastOptions> ShowToastNotification;
}

public enum ToastType
{
    /// <summary>
    /// Normal = default makes Normal the zero value, so an unset ToastType reads as Normal.
    /// </summary>
    Normal = default,
    Warning,
    Error,
    Success
}

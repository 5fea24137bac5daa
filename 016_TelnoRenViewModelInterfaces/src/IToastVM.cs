/*
 * Shows toast notifications from options or from plain text, has a Try variant that returns a
 * bool, and defines four toast types.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces;

public interface IToastVM
{
    void ShowToast(ToastOptions options);
    void ShowToast(string text);
    bool TryShowToast(ToastOptions options);
    event Action<ToastOptions> ShowToastNotification;
}

public enum ToastType
{
    Normal,
    Warning,
    Error,
    Success
}

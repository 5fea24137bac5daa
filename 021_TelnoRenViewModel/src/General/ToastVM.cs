/*
 * Raises toast notifications to ShowToastNotification listeners, either with options the caller
 * supplies or with preset defaults that hide on click, use a fixed duration and show a close
 * button.
 */
using System;

using MelraLin.Utils.Types.Extensions;
using MelraLin.WPF.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General {
    public sealed class ToastVM : ViewModelBase, IToastVM {
        private readonly ToastOptions _defaultOptions;

        public event Action<ToastOptions> ShowToastNotification = a => { };

        public ToastVM() {
            _defaultOptions = new ToastOptions {
                HideOnClick            = true,
                Duration               = 3.s(),
                IsCloseButtonVisible = true,
            };
        }

        public void ShowToast(string text) {
            // The with expression copies the defaults and replaces only Text, so _defaultOptions
            // stays the same for every toast.
            ShowToastNotification.Invoke(_defaultOptions with { Text = text });
        }

        public void ShowToast(ToastOptions options) {
            ShowToastNotification.Invoke(options);
        }
    }
}

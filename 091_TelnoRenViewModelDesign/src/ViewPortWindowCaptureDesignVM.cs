/*
 * A capture-window sample that reuses the base window's content. It adds a config factory that
 * always returns null and a quick-config command that is never assigned.
 */
using System;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class ViewPortWindowCaptureDesignVM : ViewPortWindowDesignVM, IViewPortWindowCaptureVM
    {
        /// <summary>
        /// Returns null, so callers get no device config view model.
        /// </summary>
        public IVideoDeviceConfigVM CreateConfigVM()
        {
            return null;
        }

        /// <summary>
        /// `new` hides the base property, which also returns null. This one is never assigned, so
        /// it stays null.
        /// </summary>
        public new ICommand OpenQuickConfigCommand { get; private set; }
        public event Action<IViewPortWindowVM> ShowQuickConfigDialog;
    }
}

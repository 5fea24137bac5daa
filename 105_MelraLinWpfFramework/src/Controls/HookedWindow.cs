/*
 * Gives a WPF window a hook into its Win32 message loop. When the native source is initialized,
 * Hook makes sure the window handle exists, wraps it for the interop helpers and assigns its
 * HwndSource, and that setter attaches CustomWndProc. Subclasses override CustomWndProc to react
 * to messages.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Windows;
using System.Windows.Interop;
using MelraLin.Win32.InteropHelpers;
using Vanara.PInvoke;


namespace MelraLin.WpfFramework.Controls
{
    public class HookedWindow : System.Windows.Window
    {
        private HwndSource _source;

        protected virtual HwndSource Source 
        {
            get => _source;
            set
            {
                // A null source throws here before any hook is removed, so the current hook stays
                // attached.
                value = value ?? throw new ArgumentNullException(nameof(value), @"hwndsource is null");

                // Detaching from the previous source first keeps CustomWndProc hooked only on the
                // current one.
                _source?.RemoveHook(CustomWndProc);
                _source = value;
                _source.AddHook(CustomWndProc);
            }
        }

        public MelraLin.Win32.InteropHelpers.Window InteropWindow
        {
            get;
            protected set;
        }

        [SecuritySafeCritical]
        protected override void OnSourceInitialized(EventArgs e)
        {
            Hook();
            base.OnSourceInitialized(e);
        }

        
        [SecurityCritical]
        protected void Hook()
        {
            var handle = new WindowInteropHelper(this).EnsureHandle();

            InteropWindow = new MelraLin.Win32.InteropHelpers.Window(new HWND(handle));
            Source        = HwndSource.FromHwnd(handle);
        }

        [SecurityCritical]
        protected virtual nint CustomWndProc(
                nint hWnd,
                int  msg,
                nint wParam,
                nint lParam,
                ref bool      handled
            )
        {
            return IntPtr.Zero;
        }
    }
}

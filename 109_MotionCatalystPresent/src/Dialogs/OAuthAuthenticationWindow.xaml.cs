using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;
using MelraLin.Networking.OAuth;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;

namespace MotionCatalyst.Present.Dialogs;
public sealed partial class OAuthAuthenticationWindow : CustomWindow, IBindWindow<IOAuthBrowserParser>
{
    /// <summary>
    /// Called with a null handle, so the option applies process-wide to the WinINet session the
    /// WebBrowser control uses.
    /// </summary>
    [DllImport("wininet.dll", EntryPoint = "InternetSetOption", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);
    /// <summary>
    /// Setting this option switches cookie persistence on or off depending on the value written to
    /// the buffer.
    /// </summary>
    private const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
    private const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;
    private const int INTERNET_SUPPRESS_COOKIE_PERSIST_RESET = 4;
    /// <summary>
    /// Null until Bind and again after Unbind; every navigation handler returns early while it is
    /// null.
    /// </summary>
    private IOAuthBrowserParser? _vm;

    public OAuthAuthenticationWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// WM_CANCELMODE reaching the browser host closes the window, so the sign-in window never
    /// lingers without its modal state.
    /// </summary>
    private IntPtr WebBrowserMessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        const int WM_CANCELMODE = 130;

        if (msg == WM_CANCELMODE)
            Close();

        return IntPtr.Zero;
    }

    private void WebBrowserNavigated(object sender, NavigationEventArgs e)
    {
        //This occurs when the webpage has successfully loaded the new uri
        if (_vm is null)
            return;

        // Close here sets DialogResult to true first, so the caller reads a completed sign-in;
        // Navigating's Close leaves it unset.
        switch (_vm.OnNavigated(e.Uri))
        {
            case BrowserNavigatedAction.Continue:
                break;
            case BrowserNavigatedAction.Close:
                DialogResult = true;
                Close();
                break;
            default:
                // An unknown action value fails loudly rather than leaving the window open in an
                // undefined state.
                throw new ArgumentOutOfRangeException();
        }
    }

    private void WebBrowserNavigating(object sender, NavigatingCancelEventArgs e)
    {
        //This typically occurs when hyperlinks are clicked or the webpage has requested
        // a navigation to a new uri
        if (_vm is null)
            return;

        // Cancel stops only this navigation and keeps the page; Close ends the window without a
        // positive DialogResult.
        switch (_vm.OnNavigating(e.Uri))
        {
            case BrowserNavigationAction.Continue:
                break;
            case BrowserNavigationAction.Close:
                Close();
                break;
            case BrowserNavigationAction.Cancel:
                e.Cancel = true;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Suppresses cookie persistence in WebBrowser by disabling ie8+ file cookies. OAuth providers
    /// create cookies linked to specific client ids and we want to avoid issues with identity
    /// providers when a user authenticates as an app, then changes the client id. Suppressed
    /// cookies are stored in memory
    /// </summary>
    private static void SuppressCookiePersistence()
    {
        IntPtr optionPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(int)));

        try
        {
            // dwBufferLength cannot be 0 (zero), otherwise InternetSetOption fails. Any non-zero dwBufferLength works.
            Marshal.StructureToPtr(INTERNET_SUPPRESS_COOKIE_PERSIST, optionPtr, true);
            // The return value is ignored, so a failure leaves cookie persistence unchanged
            // without any signal.
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, optionPtr,
                sizeof(int));
        }
        finally
        {
            // Freed in finally so the four-byte buffer is released even if marshaling or the
            // native call throws.
            Marshal.FreeCoTaskMem(optionPtr);
        }
    }

    /// <summary>
    /// Writes the reset value into the same process-wide option, restoring the default persistence
    /// behavior.
    /// </summary>
    private static void ResetCookiePersistence()
    {
        IntPtr optionPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(int)));

        try
        {
            // dwBufferLength cannot be 0 (zero), otherwise InternetSetOption fails. Any non-zero dwBufferLength works.
            Marshal.StructureToPtr(INTERNET_SUPPRESS_COOKIE_PERSIST_RESET, optionPtr, true);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, optionPtr,
                sizeof(int));
        }
        finally
        {
            Marshal.FreeCoTaskMem(optionPtr);
        }
    }

    public void Bind(IOAuthBrowserParser viewModel)
    {
        _vm = viewModel;
        // Navigation waits for Loaded because the browser's message hook and native control need
        // the window to exist.
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Hooked on every Loaded, so a window that loads more than once adds the hook again.
        webBrowser.MessageHook += WebBrowserMessageHook;

        if (_vm is not null)
            webBrowser.Navigate(_vm.Uri);
    }

    public void Unbind(IOAuthBrowserParser viewModel)
    {
        // Only the Loaded subscription is removed; the message hook stays attached to the browser.
        this.Loaded -= OnLoaded;
        _vm = null;
    }
}

/*
 * Shows modal error, information, question and warning messages. Most public overloads only fill a
 * ShowDialogOptions and pass it to ShowDialog. ShowDialog hands the work to the dispatcher set
 * through SetDispatcher, or uses the native MessageBox when none is set. On the UI thread,
 * ShowDialogAssumingUiThread builds a MessageDialog, picks an owner window and plays a sound. It
 * also records the dialog in a locked list while it is open, so CloseAll can close open dialogs
 * from any thread. If the custom dialog throws, the native MessageBox is tried, and if that fails
 * too the options' DefaultResult is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MelraLin.WpfFramework.Helpers;
using MelraLin.WpfFramework.Audio;
using MotionCatalyst.Logging;
using Xceed.Wpf.Toolkit;
using MessageBoxResult = TelnoRen.Model.Interfaces.Messages.MessageBoxResult;

namespace MelraLin.WpfFramework.Dialogs
{
    public sealed class MessageDialogService : IMessageDialogService, TelnoRen.Model.Interfaces.Platform.IMessageDialogService
    {
        /// <summary>
        /// Holds the dialogs that are currently showing. Each is added just before its modal loop
        /// starts and removed in a finally block. Every access is under _syncRoot because CloseAll
        /// may read the list from another thread.
        /// </summary>
        private readonly List<MessageDialog> _dialogs = [];
        private readonly Lock _syncRoot = new();
        /// <summary>
        /// Stays null until SetDispatcher is called. Readers copy it into a local once, so the null
        /// check and the later use see the same value even if it is replaced in between.
        /// </summary>
        private Dispatcher _dispatcher;

        /// <summary>
        /// Returns without closing anything when no dispatcher is set. The list is copied under the
        /// lock because each closing dialog removes itself in its finally block, which would change
        /// the list during enumeration. The closes are only queued, so this returns before the
        /// dialogs actually close.
        /// </summary>
        public void CloseAll()
        {
            var disp = _dispatcher;
            if (disp is null) return;

            List<MessageDialog> snapshot;
            lock (_syncRoot)
                snapshot = _dialogs.ToList();

            foreach (var dlg in snapshot)
            {
                // Closing a window from a thread other than the one that owns it throws. Queueing
                // on the dispatcher runs Close on the UI thread, which ends the matching
                // dialog.ShowDialog() call.
                disp.BeginInvoke(dlg.Close); // uses Window.Close() on UI thread
            }
        }

        /// <summary>
        /// There is no null check. Passing null sends later ShowDialog calls back to the native
        /// MessageBox fallback.
        /// </summary>
        public void SetDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public MessageBoxResult ShowErrorDialog(Window ownerWindow, string header, string content, UserChoice checkboxChoice = null)
            => ShowDialog(new ShowDialogOptions(
                header: header,
                content: content,
                icon: MessageBoxImage.Stop,
                buttons: TelnoRen.Model.Interfaces.Messages.MessageBoxButton.OK,
                owner: ownerWindow,
                checkboxChoice: checkboxChoice));


        public MessageBoxResult ShowErrorDialog(string header, string content)
            => ShowDialog(new ShowDialogOptions(
                header: header,
                content: content,
                icon: MessageBoxImage.Stop,
                buttons: TelnoRen.Model.Interfaces.Messages.MessageBoxButton.OK));


        /// <summary>
        /// Returns true only for Yes. Any other result returns false, including the OK default that
        /// comes back when both the dialog and the MessageBox fail.
        /// </summary>
        public bool ShowErrorDialogYesNo(string header, string content)
        {
            var opts = new ShowDialogOptions(
                header: header,
                content: content,
                icon: MessageBoxImage.Stop,
                buttons: TelnoRen.Model.Interfaces.Messages.MessageBoxButton.YesNo);

            var result = ShowDialog(opts);

            return result == MessageBoxResult.Yes;
        }


        /// <summary>
        /// With no buttons given, the options default to a single OK button.
        /// </summary>
        public MessageBoxResult ShowErrorDialogWithLink(string header, string content, string linkUrl)
        => ShowDialog(new ShowDialogOptions(
                header: header,
                content: content,
                icon: MessageBoxImage.Stop,
                linkUrl: linkUrl
             ));

        /// <summary>
        /// Does not block the caller: the dialog is queued at Background priority, so it shows
        /// after higher-priority dispatcher work. It uses _dispatcher, or the application's
        /// dispatcher if that field is null. In the second case ShowDialog inside the lambda still
        /// sees a null _dispatcher and shows the native MessageBox on that thread.
        /// </summary>
        public void ShowErrorDialogWithLinkQueued(string header, string content, string linkUrl)
        {
            var disp = _dispatcher ?? System.Windows.Application.Current?.Dispatcher;

            if (disp is null)
            {
                // With no dispatcher at all, a native message box shows on the calling thread and
                // blocks it. It also opens the link automatically after it closes.
                ShowMessageBox(new ShowDialogOptions(
                    header: header,
                    content: content,
                    icon: MessageBoxImage.Stop,
                    linkUrl: linkUrl));
                return;
            }

            disp.BeginInvoke(DispatcherPriority.Background, () =>
            {
                try
                {
                    ShowDialog(new ShowDialogOptions(
                        header: header,
                        content: content,
                        icon: MessageBoxImage.Stop,
                        linkUrl: linkUrl));
                }
                catch (Exception innerEx)
                {
                    // Nobody waits on the queued work, so failures are logged here rather than
                    // thrown back to a caller.
                    Log.Present.Error(innerEx, "Error showing queued error dialog");
                }
            });
        }

        public MessageBoxResult ShowErrorDialogWithLink(Window ownerWindow, string header, string content, string linkUrl)
            => ShowDialog(new ShowDialogOptions(
                header: header,
                content: content,
                icon: MessageBoxImage.Stop,
                owner: ownerWindow,
                linkUrl: linkUrl
                ));

        public MessageBoxResult ShowInfoDialog(Window ownerWindow, string header, string content, TelnoRen.Model.Interfaces.Messages.MessageBoxButton messageBoxButton = TelnoRen.Model.Interfaces.Messages.MessageBoxButton.OK)
            => ShowDialog(new ShowDialogOptions(
                header: header,
                content: content,
                icon: MessageBoxImage.Information,
                buttons: messageBoxButton,
                owner: ownerWindow));


        public MessageBoxResult ShowInfoDialog(string header, string content)
            => ShowDialog(new ShowDialogOptions(
                header: header,
                content: content,
                icon: MessageBoxImage.Information));


        public MessageBoxResult ShowInfoDialog(Window ownerWindow, string header, string content, UserChoice checkboxChoice)
            => ShowDialog(new ShowDialogOptions(
                header: header,
                content: content,
                icon: MessageBoxImage.Information,
                checkboxChoice: checkboxChoice,
                owner: ownerWindow));


        /// <summary>
        /// Esc and Enter are disabled and Alt+F4 is blocked, so the user has to press a button.
        /// showQuestionAsWarning swaps the icon to Warning, and through GetSoundByIcon the sound
        /// changes to the warning sound as well.
        /// </summary>
        public MessageBoxResult ShowQuestionDialog(Window ownerWindow, string header, string content, TelnoRen.Model.Interfaces.Messages.MessageBoxButton messageBoxButton, string[] buttonTexts = null, bool showQuestionAsWarning = false, UserChoice checkboxChoice = null)
            => ShowDialog(new ShowDialogOptions(
                header: header,
                content: content,
                icon: showQuestionAsWarning ? MessageBoxImage.Warning : MessageBoxImage.Question,
                buttons: messageBoxButton,
                owner: ownerWindow,
                closeOnEsc: false,
                closeOnEnter: false,
                disableAltF4: true,
                defaultResult: MessageBoxResult.OK,
                buttonTexts: buttonTexts,
                checkboxChoice: checkboxChoice));

        public MessageBoxResult ShowWarningDialog(Window ownerWindow, string header, string content, TelnoRen.Model.Interfaces.Messages.MessageBoxButton messageBoxButton = TelnoRen.Model.Interfaces.Messages.MessageBoxButton.OK, UserChoice checkboxChoice = null)
            => ShowDialog(new ShowDialogOptions(
                header: header,
                content: content,
                icon: MessageBoxImage.Warning,
                buttons: messageBoxButton,
                checkboxChoice: checkboxChoice,
                owner: ownerWindow));


        public MessageBoxResult ShowWarningDialog(string header, string content)
            => ShowDialog(new ShowDialogOptions(
                header: header,
                content: content,
                icon: MessageBoxImage.Warning));


        /// <summary>
        /// These explicit interface members pass a null owner, so GetOwnerWindowOrNull picks the
        /// owner.
        /// </summary>
        TelnoRen.Model.Interfaces.Messages.MessageBoxResult TelnoRen.Model.Interfaces.Platform.IMessageDialogService.ShowInfoDialog(string header, string content, TelnoRen.Model.Interfaces.Messages.MessageBoxButton messageBoxButton)
            => ShowInfoDialog(null, header, content, messageBoxButton);

        TelnoRen.Model.Interfaces.Messages.MessageBoxResult TelnoRen.Model.Interfaces.Platform.IMessageDialogService.ShowQuestionDialog(string header, string content, TelnoRen.Model.Interfaces.Messages.MessageBoxButton messageBoxButton, string[] buttonTexts, bool showQuestionAsWarning)
            => ShowQuestionDialog(null, header, content, messageBoxButton, buttonTexts, showQuestionAsWarning);


        TelnoRen.Model.Interfaces.Messages.MessageBoxResult TelnoRen.Model.Interfaces.Platform.IMessageDialogService.ShowWarningDialog(string header, string content, TelnoRen.Model.Interfaces.Messages.MessageBoxButton messageBoxButton)
            => ShowWarningDialog(null, header, content, messageBoxButton);


        /// <summary>
        /// An explicit owner is returned unchanged, without any visibility check. Otherwise the
        /// Win32 active window of the calling thread is matched against the application's windows,
        /// with MainWindow as the fallback. A visible owned tool window is then preferred over that
        /// window.
        /// </summary>
        private Window GetOwnerWindowOrNull(Window ownerWindow)
        {
            if (ownerWindow is not null)
            {
                return ownerWindow;
            }

            if (System.Windows.Application.Current is null)
            {
                return null;
            }

            var hwnd = Vanara.PInvoke.User32.GetActiveWindow();
            // A zero handle means the thread has no active window. Otherwise each application
            // window's HWND is compared with it, and a window from outside the application yields
            // null.
            Window activeWindow = hwnd == (Vanara.PInvoke.HWND)IntPtr.Zero ? null : System.Windows.Application.Current.Windows.OfType<Window>().SingleOrDefault(window => (Vanara.PInvoke.HWND)new System.Windows.Interop.WindowInteropHelper(window).Handle == hwnd);

            ownerWindow = activeWindow ?? System.Windows.Application.Current.MainWindow;

            if (ownerWindow is null)
            {
                return null;
            }

            // try to find a visible tool window to be the owner of the dialog
            var visibleToolWindow = ownerWindow
                .OwnedWindows
                .Cast<Window>()
                .LastOrDefault(v => v.IsVisible && v is not MessageDialog) ?? ownerWindow;

            ownerWindow = visibleToolWindow;

            // A MessageDialog can still get here when it was the active window and owns no visible
            // tool window. Returning null leads to CenterScreen placement.
            if (!ownerWindow.IsVisible || ownerWindow is MessageDialog)
            {
                // If the owner window is hidden, we cannot use it as the owner.
                return null;
            }

            return ownerWindow;
        }

        /// <summary>
        /// None and Information both map to the Info sound. WPF's alias values (Hand and Error for
        /// Stop, Asterisk for Information, Exclamation for Warning) share numbers with these cases,
        /// so they match too. Any other value throws, and the throw happens before the fallback try
        /// block, so it reaches the caller.
        /// </summary>
        private global::MotionCatalyst.Settings.Program.SoundType GetSoundByIcon(MessageBoxImage icon) => icon switch
        {
            MessageBoxImage.None => global::MotionCatalyst.Settings.Program.SoundType.Info,
            MessageBoxImage.Stop => global::MotionCatalyst.Settings.Program.SoundType.Error,
            MessageBoxImage.Question => global::MotionCatalyst.Settings.Program.SoundType.Question,
            MessageBoxImage.Information => global::MotionCatalyst.Settings.Program.SoundType.Info,
            MessageBoxImage.Warning => global::MotionCatalyst.Settings.Program.SoundType.Warning,
            _ => throw new NotImplementedException("MessageBoxImage: " + icon)
        };

        /// <summary>
        /// Blocks the calling thread until the dialog closes. Dispatcher.Invoke runs the delegate
        /// directly when already on the dispatcher's thread, and rethrows exceptions from it.
        /// </summary>
        private MessageBoxResult ShowDialog(ShowDialogOptions opts)
        {
            Log.Present.Info($"Show dialog with header [{opts.Header}], content [{opts.Content}], buttons [{opts.Buttons}]");

            var disp = _dispatcher;
            if (disp is null)
            {
                Log.Present.Warn("No dispatcher available, falling back to MessageBox.");
                return ShowMessageBox(opts);
            }

            Log.Present.Debug("Trying to invoke message dialog on dispatcher, with timeout.");

            return disp.Invoke(() => ShowDialogAssumingUiThread(opts));
        }

        private MessageBoxResult ShowDialogAssumingUiThread(ShowDialogOptions opts)
        {
            // Everything up to the try block runs without the MessageBox fallback. An unknown
            // icon, or a LinkUrl that the Uri constructor rejects, throws straight to the caller.
            ArgumentNullException.ThrowIfNull(opts, nameof(opts));

            var linkUrlVisibility = opts.LinkUrl is not null ? Visibility.Visible : Visibility.Collapsed;
            var checkBoxVisbility = opts.CheckboxChoice is not null ? Visibility.Visible : Visibility.Collapsed;
            var sound = GetSoundByIcon(opts.Icon);
            // Resolved on the UI thread, because GetOwnerWindowOrNull reads WPF windows and the
            // thread's active window.
            var owner = GetOwnerWindowOrNull(opts.Owner);

            // Owner and startup location are set together, so a dialog without an owner is
            // centered on the screen instead.
            var dialog = new MessageDialog()
            {
                DisableAltF4Close = opts.DisableAltF4,
                EnableCloseOnEscapeKey = opts.CloseOnEsc,
                EnableCloseOnEnterKey = opts.CloseOnEnter,
                Topmost = opts.TopMost,
                ShowInTaskbar = opts.ShowInTaskbar,
                Title = opts.Header,
                MessageTextBlock = { Text = opts.Content },
                LinkTextBlock =
                        {
                            Visibility = linkUrlVisibility,
                            Tag = opts.LinkUrl is null ? null : new Uri(opts.LinkUrl) // Tag must be of type `Uri` => so we can resolve link as `Hyperlink` in `MessageDialog.xaml`
                        },
                UserCheckBox =
                        {
                            Content = opts.CheckboxChoice?.CheckboxContent,
                            Visibility = checkBoxVisbility
                        } ,
                Owner = owner,
                WindowStartupLocation =
                    owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner
            };

            // Default button captions are replaced only when custom texts are given. Then
            // opts.Buttons and opts.Icon decide the visible buttons and the image.
            if (opts.ButtonTexts is not null)
            {
                dialog.SetButtonTexts(opts.ButtonTexts, opts.Buttons);
            }

            dialog.CollapseUnusedButtons(opts.Buttons);
            dialog.ShowDescriptionImage(opts.Icon);

            // The sound starts before the modal loop, because ShowDialog blocks until the dialog
            // closes.
            SoundPlayerService.PlaySound(sound);

            // Registered before showing, so CloseAll can reach the dialog while its modal loop
            // runs.
            lock (_syncRoot)
            {
                _dialogs.Add(dialog);
            }

            try
            {
                // Runs a nested message loop and returns when the window closes, whether by a
                // button, a key or CloseAll.
                dialog.ShowDialog();
                
                // Call the checkbox action (if any), and pass state to it
                opts.CheckboxChoice?.CheckboxAction?.Invoke(dialog.UserCheckBox.IsChecked);

                return dialog.Result;
            }
            catch (Exception ex)
            {
                // The dialog may have failed before or during display. In either case the user
                // then gets the native box with the same text.
                Log.Present.Error(ex, FormattableStringFactory.Create("Error showing dialog with title {0}. Falling back to MessageBox", opts.Header));

                try
                {
                    return ShowMessageBox(opts);
                }
                catch (Exception ex2)
                {
                    Log.Present.Error(ex2, "Error showing messagebox. Returning default choice: " + opts.DefaultResult);
                    // For example, a ShowQuestionDialog with YesNo buttons that ends up here
                    // returns OK, since that method fixes defaultResult to OK.
                    return opts.DefaultResult;
                }
            }
            finally
            {
                // Removal runs on success and on failure alike, so CloseAll never queues Close for
                // a dialog that has already finished.
                lock (_syncRoot)
                {
                    _dialogs.Remove(dialog);
                }
            }
        }

        /// <summary>
        /// The casts convert by numeric value, so the model's button and result enums must have the
        /// same numbers as WPF's. The box has no owner and shows on the current thread.
        /// </summary>
        private MessageBoxResult ShowMessageBox(ShowDialogOptions opts)
        {
            Log.Present.Info("Show message box.");

            var result = (MessageBoxResult)System.Windows.MessageBox.Show(opts.Content, opts.Header, (System.Windows.MessageBoxButton)opts.Buttons, opts.Icon, (System.Windows.MessageBoxResult)opts.DefaultResult);

            // The native box cannot show a link, so the URL is opened once the box closes,
            // whichever button was pressed.
            if (opts.LinkUrl is not null)
            {
                Log.Present.Info("Automatically open url, since link URL is not available in native MessageBox GUI.");
                Log.Present.Debug($"Url: {opts.LinkUrl}");

                TelnoRen.Utilities.BrowserHelper.Browser.TryOpenUrl(opts.LinkUrl);
            }

            Log.Present.Info("Message box closed. Result: " + result);

            return result;
        }

        /// <summary>
        /// Immutable set of settings for one call. The defaults are OK only, closing on Esc and
        /// Enter, Alt+F4 blocked, OK as the default result, topmost, and shown in the taskbar.
        /// </summary>
        private sealed class ShowDialogOptions
        {
            public ShowDialogOptions(
                string header,
                string content,
                MessageBoxImage icon,
                TelnoRen.Model.Interfaces.Messages.MessageBoxButton buttons = TelnoRen.Model.Interfaces.Messages.MessageBoxButton.OK,
                Window owner = null,
                string linkUrl = null,
                bool closeOnEsc = true,
                bool closeOnEnter = true,
                bool disableAltF4 = true,
                MessageBoxResult defaultResult = MessageBoxResult.OK,
                string[] buttonTexts = null,
                UserChoice checkboxChoice = null,
                bool topMost = true,
                bool showInTaskbar = true)
            {
                Header = header;
                Content = content;
                Icon = icon;
                Buttons = buttons;
                Owner = owner;
                LinkUrl = linkUrl;
                CloseOnEsc = closeOnEsc;
                CloseOnEnter = closeOnEnter;
                DisableAltF4 = disableAltF4;
                DefaultResult = defaultResult;
                ButtonTexts = buttonTexts;
                CheckboxChoice = checkboxChoice;
                TopMost = topMost;
                ShowInTaskbar = showInTaskbar;
            }

            public string Header { get; }
            public string Content { get; }
            public MessageBoxImage Icon { get; }
            public TelnoRen.Model.Interfaces.Messages.MessageBoxButton Buttons { get; }
            public Window Owner { get; }
            public string LinkUrl { get; }
            public bool CloseOnEsc { get; }
            public bool CloseOnEnter { get; }
            public bool DisableAltF4 { get; }
            public MessageBoxResult DefaultResult { get; }
            public string[] ButtonTexts { get; }
            public UserChoice CheckboxChoice { get; }
            public bool TopMost { get; }
            public bool ShowInTaskbar { get; }
        }
    }
}

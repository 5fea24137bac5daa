/*
 * Shows custom message boxes through static entry points for plain, warning, error, info and
 * question dialogs. Each entry point builds a dialog, chooses the visible buttons and the icon,
 * shows it modally and returns the result recorded by the button the user pressed. Every dialog is
 * added to a shared static list under a lock, so CloseAll can later queue Close on each one
 * through its own dispatcher. The owner-less error and info overloads run the dialog on a new STA
 * thread and poll until it finishes, so they can be called from a thread that has no dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TelnoRen.Common;
using TelnoRen.Services.Logging;

namespace TelnoRen.Present.Dialogs
{
    public partial class MessageDialog
    {
        #region public enum

        /// <summary>
        /// Options passed to the constructor, each mapped to the boolean property of the same name.
        /// </summary>
        public enum DialogModifiers
        {
            CloseOnEnter,
            CloseOnEscape,
            OverrideAltF4,
            AllowDragMove
        }

        #endregion

        #region private variables

        /// <summary>
        /// Holds the button set requested by ShowMessageDialog and ShowWarningDialog; the other
        /// entry points leave it at OK.
        /// </summary>
        private MessageBoxButton _options = MessageBoxButton.OK;

        #endregion

        /// <summary>
        /// Starts as MessageBoxResult.None and is set by the button handlers and the Yes key path;
        /// closing by any other route returns None.
        /// </summary>
        private MessageBoxResult Result { get; set; }

        /// <summary>
        /// Shared by all threads that show dialogs, so every access goes through SyncRoot; CloseAll
        /// walks this list.
        /// </summary>
        private static readonly IList<MessageDialog> Dialogs = new List<MessageDialog>();
        private static readonly object SyncRoot = new object();
        
        public MessageDialog(params DialogModifiers [] modifiers)
        {
            InitializeComponent();
            
                // Focus starts on the button panel rather than on one particular button.
                MenuButtonStackPanel.Focus();
                YesButton.Click += YesButton_Click;
                NoButton.Click += NoButton_Click;
                CancelButton.Click += CancelButton_Click;
                OkButton.Click += OkButton_Click;
                KeyDown += MessageDialog_KeyDown;
                // Topmost keeps the dialog above the application's other non-topmost windows.
                Topmost = true;
                // Each modifier sets one flag; a repeated modifier is harmless, and an empty list
                // leaves all four flags unset.
                foreach (var m in modifiers)
                {
                    if (m == DialogModifiers.AllowDragMove)
                    {
                        AllowDragMove = true;
                    }
                    else if(m == DialogModifiers.CloseOnEnter)
                    {
                        CloseOnEnter = true;
                    }
                    else if(m == DialogModifiers.CloseOnEscape)
                    {
                        CloseOnEscape = true;
                    }
                    else if (m == DialogModifiers.OverrideAltF4)
                    {
                        OverrideAltF4 = true;
                    }
                }
        }

        private void MessageDialog_KeyDown(object sender, KeyEventArgs e)
        {
            if (!e.IsDown) return;
            // Space or Enter on a focused OK or Cancel button closes the dialog without setting
            // Result, while on the Yes button it records Yes first. A focused No button, or focus
            // elsewhere, is ignored by this handler. Example: Enter on a focused Cancel button
            // returns None, not Cancel.
            if (OkButton.IsFocused || CancelButton.IsFocused)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        Close();
                        break;
                    case Key.Enter:
                        Close();
                        break;
                }
            }
            else if (YesButton.IsFocused)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        Result = MessageBoxResult.Yes;
                        Close();
                        break;
                    case Key.Enter:
                        Result = MessageBoxResult.Yes;
                        Close();
                        break;
                }
            }
        }

        public static MessageBoxResult ShowMessageDialog(Window ownerWindow, string header, string content
            , MessageBoxButton messageBoxButton, MessageBoxImage messageBoxImage)
        {
            // Built with only OverrideAltF4 and AllowDragMove, so, unlike the warning, error and
            // info dialogs, it gets no CloseOnEnter or CloseOnEscape.
            var dialog = new MessageDialog(DialogModifiers.OverrideAltF4, DialogModifiers.AllowDragMove);
            lock (SyncRoot)
            {
                Dialogs.Add(dialog);
            }
            // Without an owner the dialog is centered on the screen; with an owner, the startup
            // location is left unchanged.
            if (ownerWindow == null)
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            dialog._options = messageBoxButton;
            dialog.CollapseUnusedButtons(messageBoxButton);
            dialog.ShowDescriptionImage(messageBoxImage);
            dialog.HeaderLabel.Content = header;
            dialog.MessageTextBlock.Text = content;
            dialog.Owner = ownerWindow;
            // ShowDialog blocks until the dialog closes, so Result is read only after the user has
            // pressed a button or closed the window.
            dialog.ShowDialog();

            return dialog.Result;
        }

        public static MessageBoxResult ShowWarningDialog(Window ownerWindow, string header, string content
            , MessageBoxButton messageBoxButton)
        {
            // Always uses the Exclamation icon, whatever button set the caller passes.
            var dialog = new MessageDialog(DialogModifiers.AllowDragMove, DialogModifiers.CloseOnEscape, DialogModifiers.CloseOnEnter);
            lock (SyncRoot)
            {
                Dialogs.Add(dialog);
            }
            if (ownerWindow == null)
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            dialog._options = messageBoxButton;
            dialog.CollapseUnusedButtons(messageBoxButton);
            dialog.ShowDescriptionImage(MessageBoxImage.Exclamation);
            dialog.HeaderLabel.Content = header;
            dialog.MessageTextBlock.Text = content;
            dialog.Owner = ownerWindow;
            dialog.ShowDialog();

            return dialog.Result;
        }

        public static MessageBoxResult ShowErrorDialog(Window ownerWindow, string header, string content)
        {
            var dialog = new MessageDialog(DialogModifiers.AllowDragMove, DialogModifiers.CloseOnEnter, DialogModifiers.CloseOnEscape);
            lock (SyncRoot)
            {
                Dialogs.Add(dialog);
            }
            // Unlike ShowMessageDialog and ShowWarningDialog, failures while preparing or showing
            // the dialog are logged, and the current Result, None if nothing was chosen, is
            // returned instead of the exception propagating.
            try
            {
                if (ownerWindow == null)
                {
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                // Error dialogs always show only OK, with the Hand icon.
                dialog.CollapseUnusedButtons(MessageBoxButton.OK);
                dialog.ShowDescriptionImage(MessageBoxImage.Hand);
                dialog.HeaderLabel.Content = header;
                dialog.MessageTextBlock.Text = content;
                dialog.Owner = ownerWindow;
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Present.DebugFormat("Failed to show error dialog: {0}", ex);
            }
            return dialog.Result;
        }

        public static MessageBoxResult ShowErrorDialog(string header, string content)
        {
            // The lambda captures result and done and writes them on the new thread; this thread
            // reads them after the loop below ends.
            var result = MessageBoxResult.None;
            var done = false;
            var t = new Thread(() =>
                                   {
                                       result = ShowErrorDialog(null, header, content);
                                       done = true;
                                   });
            // WPF windows need a single-threaded apartment thread, and the apartment state must be
            // set before Start to take effect.
            t.TrySetApartmentState(ApartmentState.STA);
            t.Start();
            // The calling thread polls every 100 ms until the dialog thread sets done, so it stays
            // blocked for as long as the dialog is open, plus up to one poll interval.
            while (!done)
            {
                Thread.Sleep(100);
            }

            
            return result;
        }


        public static MessageBoxResult ShowInfoDialog(Window ownerWindow, string header, string content
            , MessageBoxButton messageBoxButton)
        {
            var dialog = new MessageDialog(DialogModifiers.AllowDragMove, DialogModifiers.CloseOnEnter, DialogModifiers.CloseOnEscape);
            if (ownerWindow == null)
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            lock (SyncRoot)
            {
                Dialogs.Add(dialog);
            }
            try
            {
                dialog.CollapseUnusedButtons(messageBoxButton);
                // Info dialogs use the Asterisk icon with the caller's button set.
                dialog.ShowDescriptionImage(MessageBoxImage.Asterisk);
                dialog.HeaderLabel.Content = header;
                dialog.MessageTextBlock.Text = content;
                dialog.Owner = ownerWindow;
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Present.DebugFormat("Failed to show info dialog: {0}", ex);
            }

            return dialog.Result;
        }

        /// <summary>
        /// Shows info dialog regardless of thread
        /// </summary>
        /// <param name="header"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static MessageBoxResult ShowInfoDialog(string header, string content)
        {
            var result = MessageBoxResult.None;
            var done = false;
            var t = new Thread(() =>
                                   {
                                       // Always shows only OK; the caller gets OK, or None if the
                                       // dialog was closed another way.
                                       result = ShowInfoDialog(null, header, content
                                                               , MessageBoxButton.OK);
                                       done = true;
                                   });
            t.TrySetApartmentState(ApartmentState.STA);
            t.Start();
            while (!done)
            {
                Thread.Sleep(100);
            }

            
            return result;
        }

        public static MessageBoxResult ShowQuestionDialog(Window ownerWindow, string header, string content
            , MessageBoxButton messageBoxButton)
        {
            // Uses the same modifiers as ShowMessageDialog, so Enter and Escape do not close a
            // question dialog through these flags.
            var dialog = new MessageDialog(DialogModifiers.OverrideAltF4, DialogModifiers.AllowDragMove);
            if (ownerWindow == null)
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            lock (SyncRoot)
            {
                Dialogs.Add(dialog);
            }
            try
            {
                dialog.CollapseUnusedButtons(messageBoxButton);
                dialog.ShowDescriptionImage(MessageBoxImage.Question);
                dialog.HeaderLabel.Content = header;
                dialog.MessageTextBlock.Text = content;
                dialog.Owner = ownerWindow;
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Present.DebugFormat("Failed to show question dialog: {0}", ex);
            }

            return dialog.Result;
        }

        private void ShowDescriptionImage(MessageBoxImage imageType)
        {
                // FindResource throws when a key cannot be found; the exception is caught and
                // written to the console, so the dialog still opens, without an icon.
                try
                {
                    //load the image source based on type
                    switch (imageType)
                    {
                        // In WPF, Error and Stop share Hand's value, Warning shares Exclamation
                        // and Information shares Asterisk, so those names land in these cases too;
                        // None leaves Fill unchanged.
                        case MessageBoxImage.Hand:
                            ImageRectangle.Fill = FindResource("Error2") as DrawingBrush;
                            break;
                        case MessageBoxImage.Exclamation:
                            ImageRectangle.Fill = FindResource("Warning2") as DrawingBrush;
                            break;
                        case MessageBoxImage.Asterisk:
                                ImageRectangle.Fill = FindResource("Info2") as DrawingBrush;
                            break;
                        case MessageBoxImage.Question:
                            ImageRectangle.Fill = FindResource("Question2") as DrawingBrush;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error in MessageDialog.ShowDescriptionImage(). " + ex);
                }
        }

        /// <summary>
        /// Shows exactly the buttons of the requested set and collapses the rest, so the layout
        /// closes the gaps; for example, YesNo shows only Yes and No.
        /// </summary>
        private void CollapseUnusedButtons(MessageBoxButton type)
        {
            switch (type)
            {
                case MessageBoxButton.OK:
                    YesButton.Visibility = Visibility.Collapsed;
                    NoButton.Visibility = Visibility.Collapsed;
                    CancelButton.Visibility = Visibility.Collapsed;
                    OkButton.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.OKCancel:
                    OkButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    YesButton.Visibility = Visibility.Collapsed;
                    NoButton.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNo:
                    CancelButton.Visibility = Visibility.Collapsed;
                    OkButton.Visibility = Visibility.Collapsed;
                    YesButton.Visibility = Visibility.Visible;
                    NoButton.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNoCancel:
                    OkButton.Visibility = Visibility.Collapsed;
                    YesButton.Visibility = Visibility.Visible;
                    NoButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Each button handler records its result before calling Close, so the Show method can
        /// return that result once ShowDialog comes back.
        /// </summary>
        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Yes;
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            Close();
        }

        public static void CloseAll()
        {
            lock (SyncRoot)
            {
                // Close is queued through each dialog's own Dispatcher because dialogs can live on
                // different threads, as the owner-less overloads show. BeginInvoke returns at
                // once, so the lock is released without waiting for any window to close.
                for (var i = 0; i < Dialogs.Count; i++)
                {
                    var md = Dialogs[i];
                    md.Dispatcher.BeginInvoke(new ThreadStart(md.Close));
                }
            }
        }
    }
}

/*
 * Test harness for windows: a view can open one window at a time by index, grow or shrink a text
 * string, show that text in a warning, open an end-session window, and ask the open window to
 * update its DPI. The constructor fills a list of window factories and then builds the commands.
 * Setting OpenDialogIndex closes the window that is shown and builds a new one from the factory at
 * that index. Slot 0 of the list is empty, so index 0 means no window. OpenDialogIndexMin and
 * OpenDialogIndexMax give a bound control the range of valid indexes.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Present.Dialogs.Users;
using TelnoRen.Model.Interfaces;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Dialogs
{
    public sealed class TestDialogVM : ViewModelBase
    {
        /// <summary>
        /// Number of loop passes in MoreContent and number of characters LessContent cuts off.
        /// </summary>
        private const int IncrementCharacters = 20;

        /// <summary>
        /// Builds a new window instance each time it is called, so reopening an index gives a fresh
        /// window.
        /// </summary>
        private delegate CustomWindow WindowFactory();

        /// <summary>
        /// The window opened through OpenDialogIndex, or null; UpdateDpi acts only on this window.
        /// </summary>
        private CustomWindow _openDialog;
        private int _openDialogIndex;
        private string _content = "content qwerty";

        /// <summary>
        /// The position in this list is the OpenDialogIndex value that opens the window.
        /// </summary>
        private readonly List<WindowFactory> _windowFactories = new List<WindowFactory>();

        public TestDialogVM()
        {
            RegisterDialogs();

            MoreContent = new DelegateCommand(() => { 
                StringBuilder sb = new StringBuilder(Content.Length + IncrementCharacters);
                sb.Append(Content);
                // Appends the numbers 0 to 19 as text, "012345678910...19", which is 30
                // characters: ten one-digit and ten two-digit numbers.
                for (int i = 0; i < IncrementCharacters; ++i)
                {
                    sb.Append(i);
                }
                Content = sb.ToString();
            });

            LessContent = new DelegateCommand(() => {
                int newEnd = Content.Length - IncrementCharacters;
                // Cuts 20 characters but keeps at least 10: the initial 14-character "content
                // qwerty" gives 14-20=-6, clamped to 10, so the result is "content qw". Substring
                // throws if Content has fewer than 10 characters.
                newEnd = newEnd >= 10 ? newEnd : 10;
                Content = Content.Substring(0, newEnd);
            });

            ShowWarning = new DelegateCommand(() => {
                MessageDialog.Current.ShowWarningDialog("header", Content);
            });

            ShowEndSessionDialog = new DelegateCommand(() => {
                // This window is shown without being stored in _openDialog, so switching the index
                // or UpdateDpi never touches it.
                Window dlg = new MotionCatalyst.Present.Dialogs.EndSessionDialog();
                dlg.Show();
            });

            UpdateDpi = new DelegateCommand(() =>
            {
                // Does nothing when no window is open or the open window is not a DpiAwareWindow.
                DpiAwareWindow window = _openDialog as DpiAwareWindow;
                window?.TestUpdateDpi();
            });
        }

        private void RegisterDialogs()
        {
            // Placeholder so the first real window gets index 1.
            _windowFactories.Add(null);// index 0 should be nothing

            // The order of registration sets the index numbers: this window is 1, the next is 2,
            // and so on.
            RegisterDialog<MotionCatalyst.Present.Dialogs.WindowSizingFixedDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.WindowSizingCanvas>();
            RegisterDialog<MotionCatalyst.Present.Windows.SplashScreen>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.AboutScreen>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.Users.ChooseNewStudentOrGroupDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.ConfigureLightingControlDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.EndSessionDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.ForcePlateResetDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.FreeTrialDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.Users.GroupDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.HelpDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.ImportVideoDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.LessonPreviewDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.LicenseDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.MailSettingsDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.NewVersionAvailableDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.OAuthAuthenticationWindow>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.PleaseWaitDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.PleaseWaitForJobsDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.ProcessingPleaseWaitDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.QuickEmailDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.ObvaNexDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.ObvaNexLoginDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.SearchForOnlineUserProfileDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.SensorPlateConfigurationDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.SettingsDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.Users.StudentDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.TasksProgressDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.UploadToOnlineDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.UploadToYouTubeDialog>();
            RegisterDialog<MotionCatalyst.Present.Dialogs.YouTubeSettingsDialog>();
        }

        /// <summary>
        /// The new() constraint lets the lambda construct TDialog; each call of the factory makes a
        /// separate instance.
        /// </summary>
        private void RegisterDialog<TDialog>() where TDialog : CustomWindow, new()
        {
            _windowFactories.Add( () => 
                {
                    return new TDialog();
                }
                );
        }

        public ICommand MoreContent { get; }
        public ICommand LessContent { get; }
        public ICommand ShowWarning { get;  }
        public ICommand ShowEndSessionDialog { get; }

        public ICommand OpenCloseAll { get; }

        public ICommand UpdateDpi { get; }

        public string Content
        {
            get {  return _content;  }
            set {  SetValue(ref _content, value);  }
        }


        #region private methods

        /// <summary>
        /// Clears the field after closing so a later close or UpdateDpi does not reach the old
        /// window.
        /// </summary>
        private void CloseCurrentDialog()
        {
            _openDialog?.Close();
            _openDialog = null;
        }

        /// <summary>
        /// The current window is closed first even when the new index is invalid, so an
        /// out-of-range index, or 0, leaves no window open.
        /// </summary>
        private void SwitchOpenDialog(int dialogToOpen)
        {
            CloseCurrentDialog();

            if (dialogToOpen > 0 && dialogToOpen < _windowFactories.Count)
            {
                WindowFactory factory = _windowFactories[dialogToOpen];
                if (factory != null)
                {
                    _openDialog = factory();
                    _openDialog.Show();
                }
            }
        }
        #endregion

        #region View bindable properties

        public int OpenDialogIndex
        {
            get {  return _openDialogIndex;  }
            set 
            {

                // SetValue reports whether the value changed, so setting the same index again does
                // not close and reopen the window.
                bool wasSet = SetValue(ref _openDialogIndex, value); 
                if(wasSet)
                {
                    SwitchOpenDialog(value);
                }
            }
        }

        public int OpenDialogIndexMin
        {
            get {  return 0;  }
        }

        public int OpenDialogIndexMax
        {
            // One less than Count because of the empty slot 0; with 31 registered windows the
            // maximum is 31.
            get {  return _windowFactories.Count - 1;  }
        }
        #endregion
    }
}

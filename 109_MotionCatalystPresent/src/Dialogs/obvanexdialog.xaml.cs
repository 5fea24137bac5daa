/*
 * Hosts the online dialog and turns the view model's requests for login, import and confirmation
 * prompts into modal windows owned by this one. Bind attaches five handlers to events on the
 * current-login, inbox and explorer child view models, and Unbind detaches the same five, so the
 * two lists must stay in step or a handler stays attached after the window is gone. The three list
 * boxes' selection handlers copy each list's selection changes into the matching explorer
 * collection through one shared helper.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Controls;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.Managers;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs
{
    public sealed partial class ObvaNexDialog : CustomWindow, IBindWindow<IObvaNexDialogVM>
    {
        public ObvaNexDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the online dialog that a menu's online entry asks for (IObvaNexCurrentLoginVM.ShowObvaNexDialog).
        /// </summary>
        public static void Show(System.Windows.DependencyObject owner, IObvaNexDialogVM vm)
        {
            // The window is disposed once ShowDialog returns, which for a modal dialog is when it
            // has closed.
            using var win = WindowManager.Instance.CreateChildWindow<ObvaNexDialog, IObvaNexDialogVM>(owner, vm, WindowProperties.SizeRelativeToParentLargeHideMinimize);
            win.ShowDialog();
        }

        public void Bind(IObvaNexDialogVM viewModel)
        {
            // The handler returns the login dialog's Task, so whoever raises this event can await
            // the login window's closing.
            viewModel.CurrentLoginVM.ShowLoginDialogAsync += HandleShowLoginDialogAsync;
            // Inbox and explorer share this import handler, and each subscription needs its own
            // removal in Unbind.
            viewModel.InboxVM.ShowImportVideoDialog += ShowImportVideoConfirmationDialog;
            viewModel.InboxVM.ShowDeclineShareConfirmationDialog += ShowDeclineShareConfirmationDialog;
            viewModel.ExplorerVM.ShowImportVideoDialog += ShowImportVideoConfirmationDialog;
            viewModel.ExplorerVM.ShowDeleteConfirmationDialog += ShowDeleteConfirmationDialog;
        }

        public void Unbind(IObvaNexDialogVM viewModel)
        {
            viewModel.CurrentLoginVM.ShowLoginDialogAsync -= HandleShowLoginDialogAsync;
            viewModel.InboxVM.ShowImportVideoDialog -= ShowImportVideoConfirmationDialog;
            viewModel.InboxVM.ShowDeclineShareConfirmationDialog -= ShowDeclineShareConfirmationDialog;
            viewModel.ExplorerVM.ShowImportVideoDialog -= ShowImportVideoConfirmationDialog;
            viewModel.ExplorerVM.ShowDeleteConfirmationDialog -= ShowDeleteConfirmationDialog;
        }

        /// <summary>
        /// Passing this window as owner makes the login dialog a child of the online dialog.
        /// </summary>
        private Task HandleShowLoginDialogAsync(IObvaNexLoginDialogVM obj) => ObvaNexLoginDialog.ShowAsync(this, obj);
         
        private bool ShowDeclineShareConfirmationDialog()
        {
            // Only Yes counts as confirmation; No and Cancel both return false, so cancelling is
            // treated the same as declining.
            return MessageDialog.Current.ShowQuestionDialog(GetWindow(this), "Decline share?", 
                            "Do you really want to decline this share request?", MessageBoxButton.YesNoCancel) == MessageBoxResult.Yes;
        }

        private bool ShowDeleteConfirmationDialog(int numRecordingsSelected)
        {
            // A count of 0 or 1 picks the singular wording; for example, 3 selected recordings
            // show "Delete videos?". Either branch returns true only on Yes.
            return numRecordingsSelected <= 1
                ? MessageDialog.Current.ShowQuestionDialog(GetWindow(this), "Delete video?",
                            "This will delete the video from the Online database. Any video owned by you will also be deleted from those the video have been shared with!", 
                            MessageBoxButton.YesNoCancel) == MessageBoxResult.Yes
                : MessageDialog.Current.ShowQuestionDialog(GetWindow(this), "Delete videos?",
                            "This will delete the videos from the Online database. Any videos owned by you will also be deleted from those the videos have been shared with!",
                            MessageBoxButton.YesNoCancel) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// A ListBox's SelectedItems cannot bind, so each explorer list hands its selection changes to the
        /// explorer's collection for that category (the download and delete of the selection read it).
        /// </summary>
        private void SwingsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the DataContext is not the dialog view model, for example before binding, the
            // change is dropped and the collection is not updated.
            if (DataContext is IObvaNexDialogVM vm)
                CopySelectionChange(e, vm.ExplorerVM.SelectedRecordings);
        }

        private void LessonsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is IObvaNexDialogVM vm)
                CopySelectionChange(e, vm.ExplorerVM.SelectedLessons);
        }

        private void TourSwingsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is IObvaNexDialogVM vm)
                CopySelectionChange(e, vm.ExplorerVM.SelectedTourSwings);
        }

        /// <summary>
        /// The helper applies only the delta each event carries rather than rebuilding the
        /// collection, so the collection reflects only changes seen after the handler is attached.
        /// </summary>
        private static void CopySelectionChange(SelectionChangedEventArgs e, ObservableCollection<IObvaNexRecordingVM> selected)
        {
            // Removals run before additions, so an item listed in both ends up selected. Items of
            // any other type are skipped by OfType.
            foreach (var item in e.RemovedItems.OfType<IObvaNexRecordingVM>())
                selected.Remove(item);
            // The Contains check keeps the collection free of duplicates when an already selected
            // item is reported as added again.
            foreach (var item in e.AddedItems.OfType<IObvaNexRecordingVM>())
                if (!selected.Contains(item))
                    selected.Add(item);
        }

        private void ShowImportVideoConfirmationDialog(IImportVideoVM importVideoVM)
        {
            // The import dialog is owned by this window and is disposed after it closes.
            using (var dialog = WindowManager.Instance.CreateChildWindow<ImportVideoDialog, IImportVideoVM>(this, importVideoVM))
            {
                dialog.ShowDialog();
            }
        }
    }
}

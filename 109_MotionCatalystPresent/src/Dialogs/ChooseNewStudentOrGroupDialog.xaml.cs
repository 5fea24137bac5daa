/*
 * A chooser dialog for creating a student or a group. The bound view model raises one of two
 * events that carry the child dialog's view model. The matching handler opens that child window
 * modally, disposes it, then closes this dialog. Bind and Unbind attach and detach the same two
 * handlers, so each Bind needs an Unbind on the same view model or a handler stays attached.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;

namespace MotionCatalyst.Present.Dialogs
{
    /// <summary>
    /// Interaction logic for ChooseNewStudentOrGroupDialog.xaml
    /// </summary>
    public partial class ChooseNewStudentOrGroupDialog : CustomWindow, IBindWindow<IChooseNewStudentOrGroupVM>
    {
        public ChooseNewStudentOrGroupDialog()
        {
            this.InitializeComponent();
                
        }

        public void Bind(IChooseNewStudentOrGroupVM newVM)
        {
            newVM.ShowNewStudentDialogEvent += NewVMOnShowNewStudentDialogEvent;
            newVM.ShowNewStudentGroupDialogEvent += NewVMOnShowNewStudentGroupDialogEvent;
        }

        public void Unbind(IChooseNewStudentOrGroupVM oldVM)
        {
            oldVM.ShowNewStudentDialogEvent -= NewVMOnShowNewStudentDialogEvent;
            oldVM.ShowNewStudentGroupDialogEvent -= NewVMOnShowNewStudentGroupDialogEvent;
        }

        private void NewVMOnShowNewStudentDialogEvent(IStudentDialogVM studentDialogVM)
        {
            using (var studentDialog = WindowManager.Instance.CreateChildWindow<StudentDialog, IStudentDialogVM>(this, studentDialogVM))
            {
                studentDialog.ShowDialog();
            }

            // Runs only after ShowDialog returns, so the chooser stays open until the child window
            // is dismissed.
            this.Close();
        }

        private void NewVMOnShowNewStudentGroupDialogEvent(IGroupDialogVM groupDialogVM)
        {
            using (var groupDialog = WindowManager.Instance.CreateChildWindow<GroupDialog, IGroupDialogVM>(this, groupDialogVM))
            {
                groupDialog.ShowDialog();
            }

            this.Close();
        }
        private void Cancel(object sender, RoutedEventArgs e)  // close without creating a new student or group
        {
            this.Close();
        }
    }
}

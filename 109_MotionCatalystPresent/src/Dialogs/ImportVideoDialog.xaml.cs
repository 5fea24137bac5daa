/*
 * Code-behind for a video import window that keeps its student list scrolled to the view model's
 * selection and forwards requests for a new student as a messenger message. Bind subscribes to two
 * view model events and keeps the view model so that the Loaded handler can focus the save button
 * and scroll to any student already selected. Unbind removes those two subscriptions.
 */
using System;
using System.Windows;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;
using GalaSoft.MvvmLight.Messaging;
using IStudentOrGroupVM = TelnoRen.ViewModel.Interfaces.Users.IStudentOrGroupVM;

namespace MotionCatalyst.Present.Dialogs
{

    /// <summary>
    /// Interaction logic for ImportVideoDialog.xaml
    /// </summary>
    public sealed partial class ImportVideoDialog : CustomWindow, IBindWindow<IImportVideoVM>
    {
        private IImportVideoVM _vm;

        public ImportVideoDialog()
        {
            InitializeComponent();

            Loaded += ImportVideoDialogLoaded;

            Unloaded += ImportVideoDialogUnloaded;
        }

        public void Bind(IImportVideoVM newVM)
        {
         newVM.SelectedStudentChanged += VMSelectedStudentChanged;
            newVM.NewStudentViewRequested += OnNewStudentViewRequested;
            _vm = newVM;
        }

        public void Unbind(IImportVideoVM oldVM)
        {
            oldVM.SelectedStudentChanged -= VMSelectedStudentChanged;
            oldVM.NewStudentViewRequested -= OnNewStudentViewRequested;

        }

        // ReSharper disable once InconsistentNaming
        private void ImportVideoDialogLoaded(object sender, RoutedEventArgs e)
        {
            SaveButton.Focus();

            if (_vm?.SelectedStudent != null)
                StudentListBox.ScrollIntoView(_vm.SelectedStudent);
        }

        // ReSharper disable once InconsistentNaming
        private void ImportVideoDialogUnloaded(object sender, RoutedEventArgs e)
        {
        }

        private void VMSelectedStudentChanged(IStudentOrGroupVM studentOrGroupVM)
        {
            // Queued with BeginInvoke instead of run at once, so the scroll happens after the code
            // raising the event has finished.
            Dispatcher.BeginInvoke((Action)(() => StudentListBox.ScrollIntoView(studentOrGroupVM)));
        }

        void OnNewStudentViewRequested()
        {
            // Opening a student editor is left to whatever receives this message on the default
            // messenger.
            Messenger.Default.Send(new CreateOrEditStudentMessage());
        }

     
    }
}

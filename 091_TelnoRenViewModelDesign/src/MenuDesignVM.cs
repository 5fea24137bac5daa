/*
 * Design-time menu view model whose members only satisfy IMenuVM. Every method body is empty and
 * no event is ever raised. The sub view models and commands stay null unless a caller sets them.
 */
using System;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public class MenuDesignVM : IMenuVM
    {
        public ISelectStudentVM SelectStudentGroup { get; set; }
        public IHelpVM HelpSettings { get; set; }
        public ISettingsVM Settings { get; set; }
        public IMessageCenterVM MessageCenterVM { get; set; }

        public bool IsDialogVisible { get; set; }
        public event Action<bool> ShowingDialogChanged;

        public void Delete(IStudentOrGroupVM studentOrGroup)
        {
        }

        public void RequestExitApplication(object sender)
        {
        }

        public void ShowEditSelectedStudentDialog()
        {
        }

        public event Action<IStudentDialogVM> ShowEditStudentDialog;
        public event Action<IGroupDialogVM> ShowEditStudentGroupDialog;

        public void ShowChooseNewStudentOrGroupDialog()
        {
        }

        public event Action<IMenuVM> ShowChooseNewStudentOrGroupDialogEvent;

        public void SetUiLoaded()
        {
        }

        /// <summary>
        /// Ski jump branding is always shown. ShowBaseballBranding has a private setter that is
        /// never called, so it stays false.
        /// </summary>
        public bool ShowSkiJumpBranding => true;
        public bool ShowBaseballBranding { get; private set; }

        public ICommand CreateNewStudentCommand { get; set; }

        public ICommand CreateNewStudentGroupCommand { get; set; }
        public ICommand CreateNewStudentOrGroupCommand { get; set; }


        public void ShowNewStudentDialog()
        {
        }

        public void ShowNewStudentGroupDialog()
        {
        }

        /// <summary>
        /// There is nothing to release, so disposing does nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

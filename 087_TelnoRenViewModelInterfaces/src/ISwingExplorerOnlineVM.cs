using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Explorer online VM
    /// </summary>
    public interface ISwingExplorerOnlineVM : 
        IDropTargetEx, 
        IDropTarget
    {
        /// <summary>
        /// Check if we are still logged in or not
        /// </summary>
        public bool IsLoggedIn { get; }

        /// <summary>
        /// Username of existing user
        /// </summary>
        string ExistingUsername { get; set; }

        /// <summary>
        /// Password of existing user
        /// </summary>
        string ExistingPassword { get; set; }

        /// <summary>
        /// Email of existing user
        /// </summary>
        string ExistingEmail { get; set; }

        /// <summary>
        /// Password of new user
        /// </summary>
        string NewPassword { get; set; }

        /// <summary>
        /// Email of new user
        /// </summary>
        string NewEmail { get; set; }

        /// <summary>
        /// Username of new user
        /// </summary>
        string NewUsername { get; set; }

        /// <summary>
        /// Returned user name after success login
        /// </summary>
        string LoggedInUserFullName { get; }

        /// <summary>
        /// Sign up for new user
        /// </summary>
        public ICommand SignUpCommand { get; }

        /// <summary>
        /// Log out user
        /// </summary>
        public ICommand LogOutCommand { get; }

        /// <summary>
        /// Lost password recovery command
        /// </summary>
        public ICommand LostPasswordCommand { get; }

        /// <summary>
        /// Login command
        /// </summary>
        public ICommand LoginCommand { get; }

        /// <summary>
        /// Read more command
        /// </summary>
        public ICommand ReadMoreCommand { get; }

        /// <summary>
        /// Videos loaded from MotionCatalyst.Online
        /// </summary>
        ReadOnlyObservableCollection<IOnlineVideoVM> Videos { get; }

        /// <summary>
        /// Lessons
        /// </summary>
        List<object> Lessons { get; set; }

        /// <summary>
        /// List of Swings
        /// </summary>
        List<object> Swings { get; set; }

        /// <summary>
        /// Control majority of modes of interaction in panel
        /// </summary>
        SwingExplorerOnlineStates CurrentState { get; set; }
    }
}

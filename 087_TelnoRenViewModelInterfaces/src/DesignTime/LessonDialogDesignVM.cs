/*
 * Provides the lesson dialog's bindable members with no behavior. The four commands are never
 * assigned and stay null. The six events are never raised, which is the CS0067 warning suppressed
 * on the class, and Close does nothing.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", 
        Justification = "Design Time"), 
     SuppressMessage("ReSharper", "CSharpWarnings::CS0067",
         Justification = "Design Time")]
    public class LessonDialogDesignVM : ILessonDialogVM
    {
        #region Properties

        public ICommand ShowEmailDialogCommand
        {
            get;
            private set;
        }

        public ICommand SaveCommand { get; private set; }

        public ICommand DiscardCommand { get; private set; }

        public ICommand ShowYoutubeDialogCommand 
        { 
            get;
            private set;
        }

        /// <summary>
        /// MediaPath and IsUploadToYouTubeStarted are the only writable state; they start at their
        /// defaults, null and false.
        /// </summary>
        public string MediaPath { get; set; }

        public event Action CloseDialog;

        public event Action PausePlayback;

        public event Action StartPlayback;

        public event Action ShowDiscardMessageBox;

        public event Action<IQuickEmailVM> ShowEmailDialog;
        public event Action<IUploadToYouTubeDialogVM> ShowYoutubeDialog;
        public bool IsUploadToYouTubeStarted
        {
            get;
            set;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The body is empty, so calling it does not raise CloseDialog or any other event.
        /// </summary>
        public void Close()
        {
            
        }

        #endregion Methods
    }
}

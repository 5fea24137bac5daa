using MotionCatalyst.Settings.Gui;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Screen layout item view model
    /// </summary>
    public interface IScreenLayoutItemVM
    {
        /// <summary>
        /// Is enabled
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Title
        /// </summary>
        string Title { get;  }

        /// <summary>
        /// Flag that controls visibility
        /// </summary>
        bool Visibility { get; }

        /// <summary>
        /// Get the current view mode
        /// </summary>
        ViewAnglesEnum ViewMode { get;  }
    }
}

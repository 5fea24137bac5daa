using System;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Data source view model
    /// </summary>
    public interface ITakeDataSourceCaptureVM : IDisposable
    {
        /// <summary>
        /// Current state
        /// </summary>
        string State { get; }

        /// <summary>
        /// Progress value
        /// </summary>
        double SerializeProgress { get; }

        /// <summary>
        /// Device name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Is serialization indeterminate
        /// </summary>
        bool IsIndeterminate { get; }

        /// <summary>
        /// Is serialization completed
        /// </summary>
        bool IsComplete { get; }

        /// <summary>
        /// Tooltip text
        /// </summary>
        string ToolTip { get; }

        /// <summary>
        /// Has error message?
        /// </summary>
        bool HasErrorMessage { get; }

        /// <summary>
        /// Error message
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// Has info message?
        /// </summary>
        bool HasInfoMessage { get; }

        /// <summary>
        /// Info message
        /// </summary>
        string InfoMessage { get; }
    }
}

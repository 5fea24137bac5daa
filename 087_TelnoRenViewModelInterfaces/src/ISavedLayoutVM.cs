using ReactiveUI;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Saved layout VM
    /// </summary>
    public interface ISavedLayoutVM
        : IReactiveObject, IDisposable
    {
        /// <summary>
        /// The ID.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Get the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// When this layout was created in UTC.
        /// </summary>
        DateTime CreatedDate { get; }

        /// <summary>
        /// Apply layout command
        /// </summary>
        ICommand ApplyLayoutCommand { get; }

        /// <summary>
        /// Delete layout command
        /// </summary>
        ICommand DeleteLayoutCommand { get; }
    }
}

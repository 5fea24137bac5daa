using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// TreeViewItemVM
    /// </summary>
    public interface ITreeViewItemVM
    {
        /// <summary>
        /// Name to display for this item
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Is this item expanded?
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Is this item selected?
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Gets or sets the object that is data bound to this item
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// Children view models
        /// </summary>
        ReadOnlyObservableCollection<ITreeViewItemVM> Children { get; }
    }
}

using System.Windows.Controls;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    ///     Interface for Dynamic controller step 3 (export dv to animation type file)
    /// </summary>
    public interface IImportDVStep3VM
    {
        /// <summary>
        /// Set by the view to supply the image element.
        /// </summary>
        Image VideoElement { get; set; }
    }
}

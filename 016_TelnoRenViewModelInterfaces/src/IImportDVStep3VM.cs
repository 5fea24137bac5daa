/*
 * Holds a nullable WPF Image element for a video import step.
 */
using System.Windows.Controls;

namespace TelnoRen.ViewModel.Interfaces;

public interface IImportDVStep3VM
{
    Image? VideoElement { get; set; }

}

/*
 * Holds the active, checked and color state of the combined force vector.
 */
using System.Windows.Media;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;

public interface IForcesCombinedVM : IDisposable
{
    bool IsActive { get; set; }
    bool IsChecked { get; set; }
    Color Color { get; set; }
}

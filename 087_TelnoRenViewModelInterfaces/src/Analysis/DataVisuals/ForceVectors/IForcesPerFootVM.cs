/*
 * Per-foot force state: active and checked flags, a read-only enabled flag, and separate left and
 * right colors.
 */
using System.Windows.Media;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;

public interface IForcesPerFootVM : IDisposable
{
    bool IsActive { get; set; }
    bool IsEnabled { get; }
    bool IsChecked { get; set; }
    Color LeftColor { get; set; }
    Color RightColor { get; set; }
}

/*
 * Settings for force vectors per foot, with separate left and right colors; unlike
 * IForcesCombinedVM, it adds a read-only IsEnabled.
 */
using System;
using System.Windows.Media;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors
{
    public interface IForcesPerFootVM : IDisposable
    {
        bool IsActive { get; set; }
        bool IsEnabled { get; }
        bool IsChecked { get; set; }

        Color LeftColor { get; set; }
        Color RightColor { get; set; }
    }
}

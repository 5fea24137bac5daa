/*
 * Settings for combined force vectors: an active flag, a checked flag and a color.
 */
using System;
using System.Windows.Media;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors
{
    public interface IForcesCombinedVM : IDisposable
    {
        bool IsActive { get; set; }
        bool IsChecked { get; set; }
            
        Color Color { get; set; }
    }
}

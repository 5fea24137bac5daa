/*
 * Backs a take analysis window with plot view models, an open command, and toggles for position
 * annotations and downsampling.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.Windows
{
    public interface ITakeAnalysisWindowVM : IReactiveObject, IDisposable
    {
        /// <summary>
        /// Read-only observable collection, so bound views see changes but cannot alter the list.
        /// </summary>
        ReadOnlyObservableCollection<IPlotVM> Diagrams { get; }

        ICommand OpenCommand { get; }
        bool EnablePositionAnnotation { get; set; }
        bool Downsample { get; set; }
    }
}

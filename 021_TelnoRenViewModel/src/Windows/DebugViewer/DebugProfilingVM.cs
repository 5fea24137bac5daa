/*
 * Debug viewer tab view model with a single command that forces an immediate garbage collection.
 */
using System;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer
{
    /// <summary>
    /// View model for profiling tab
    /// </summary>
    public class DebugProfilingVM : ReactiveObject, IDebugProfilingVM
    {
        #region *** Commands ***

        private ICommand _collectGCCommand;

        /// <summary>
        /// Try to collect garbage
        /// </summary>
        public ICommand CollectGCCommand
        {
            // Created on first access and reused afterwards.
            get { return _collectGCCommand ?? (_collectGCCommand = new DelegateCommand(CollectGC)); }
        }

        private void CollectGC()
        {
            // Forces a blocking collection of all generations.
            GC.Collect();
        }

        #endregion
    }
}

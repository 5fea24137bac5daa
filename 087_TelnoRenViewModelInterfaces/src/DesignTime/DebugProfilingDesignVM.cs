/*
 * Design-time profiling model whose constructor does nothing, leaving CollectGCCommand null until
 * a caller assigns it.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class DebugProfilingDesignVM : IDebugProfilingVM
    {
        #region Commands and Backing Properties
        private ICommand _collectGCCommand;
        public ICommand CollectGCCommand { get; set; }

        #endregion


        public DebugProfilingDesignVM()
        {
        }
    }
}

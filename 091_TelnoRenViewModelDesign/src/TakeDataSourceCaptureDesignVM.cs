/*
 * Holds one design-time capture data source as settable values, with HasError, HasWarning and
 * HasInfoMessage fixed to true and a constant info message.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public sealed class TakeDataSourceCaptureDesignVM : ITakeDataSourceCaptureVM
    {
        public string State { get; set; }

        public double SerializeProgress { get; set; }

        public string Name { get; set; }

        public bool IsIndeterminate { get; set; }

        public bool IsComplete { get; private set; }
        
        public bool HasInfoMessage { get; } = true;

        public string InfoMessage { get; } = "Info message";

        public string ToolTip { get; set; }

        public bool HasErrorMessage { get; set; }

        public string ErrorMessage { get; set; }

        public bool HasError { get; } = true;

        public bool HasWarning { get; } = true;

        public TakeDataSourceCaptureDesignVM()
        {
            // Get-only auto-properties can still be assigned in a constructor; both keep the true
            // value their initializers already gave.
            HasError = true;

            HasWarning = true;
        }
        
        public void Dispose()
        {
        }
    }
}

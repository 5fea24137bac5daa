/*
 * Represents one crossbar port for sample data, labelled "Composite", with PinIndex left at 0.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CrossbarPortDesignVM : ICrossbarPortVM
    {
        public CrossbarPortDesignVM()
        {
            PhysicalConnector = "Composite";
        }

        public string PhysicalConnector { get; set; }

        public int PinIndex { get; set; }
    }
}

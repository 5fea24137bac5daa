/*
 * Code-behind for a forces data box whose export handler passes the plot's current model to the
 * view model for PDF export.
 */
using System.Windows;
using System.Windows.Controls;
using OxyPlot;
using TelnoRen.ViewModel.Interfaces.DataBoxes;

namespace MotionCatalyst.Present.UserControls.DataBoxes.Forces
{
    public partial class DataBoxForces : UserControl
    {
        public DataBoxForces()
        {
            InitializeComponent();
        }

        private IDataBoxForcesVM VM => DataContext as IDataBoxForcesVM;

        private void ExportPdf_OnClick(object sender, RoutedEventArgs e)
        {
            // Does nothing when DataContext is not an IDataBoxForcesVM.
            VM?.ExportPdf(_plot.ActualModel);

        }
    }
}

/*
 * Defines a WPF user control that only loads its XAML layout, and an interface to clear, load an
 * ITake and refresh a view.
 */
using System.Windows;
using System.Windows.Controls;

using TelnoRen.Model.Interfaces;
using TelnoRen.Present.Dalretix.Charting;

namespace TelnoRen.Present.Dalretix
{
    public partial class GraphViewerControl : UserControl
    {
        public GraphViewerControl()
        {
            // Builds the child elements declared in the paired XAML file.
            InitializeComponent();
        }
    }

    public interface ITakeWindowManager
    {
        void Clear();
        void LoadTake(ITake take);
        void RefreshView();
    }
}

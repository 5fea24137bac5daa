// Stand-in for OxyPlot.Wpf: a plain control that holds the plot model it shows (it draws nothing itself).
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null));

        /// <summary>The model to show.</summary>
        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>The model shown: <see cref="Model"/>.</summary>
        public virtual PlotModel ActualModel => Model;
    }
}

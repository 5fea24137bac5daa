// Stand-in for OxyPlot.Wpf: the plot defined in XAML; it owns its own model (it draws nothing itself).
namespace OxyPlot.Wpf
{
    public class Plot : PlotView
    {
        private readonly PlotModel _internalModel = new PlotModel();

        /// <summary>The plot's own model, unless a model was set.</summary>
        public override PlotModel ActualModel => Model ?? _internalModel;
    }
}

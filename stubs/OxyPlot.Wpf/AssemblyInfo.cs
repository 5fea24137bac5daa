// Stand-in for OxyPlot.Wpf: maps the OxyPlot XAML namespace to the plot controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
[assembly: XmlnsPrefix("http://oxyplot.org/wpf", "oxy")]

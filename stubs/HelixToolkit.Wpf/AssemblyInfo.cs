// Stand-in for HelixToolkit.Wpf: maps the XAML namespace the views use to the types.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]
[assembly: XmlnsPrefix("http://helix-toolkit.org/wpf", "helix")]

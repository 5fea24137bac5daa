// Stand-in for Microsoft.Xaml.Behaviors.Wpf: maps the XAML namespace the views use to the types.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors.Core")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "b")]

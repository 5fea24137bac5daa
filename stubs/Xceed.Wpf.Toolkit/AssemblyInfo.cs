// Stand-in for Xceed.Wpf.Toolkit (commercial WPF control library): maps the toolkit's XAML namespace to its types.
using System.Windows.Markup;

[assembly: XmlnsDefinition( "http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit" )]
[assembly: XmlnsPrefix( "http://schemas.xceed.com/wpf/xaml/toolkit", "xctk" )]

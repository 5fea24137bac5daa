// Stand-in for Microsoft.Expression.Drawing (Blend SDK): maps the drawing XAML namespace to the shapes.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/expression/2010/drawing", "ed")]

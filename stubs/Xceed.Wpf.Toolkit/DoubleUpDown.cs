// Stand-in for Xceed.Wpf.Toolkit (commercial WPF control library): a plain numeric up/down control for doubles.
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
  public class DoubleUpDown : UpDownBase<double?> { }
}

using System.Windows.Input;
using Xceed.Wpf.Data;

namespace Xceed.Wpf.Controls
{
  /// <summary>
  /// A control that builds a filter expression over some fields of the data, and can clear it.
  /// </summary>
  public interface IFilterExpressionProvider
  {
    ICommand ClearFilterCommand { get; }

    FilterExpressionBase FilterExpression { get; set; }

    FieldNameList FilteredFieldNames { get; }

    void ClearFilterExpression();
  }
}

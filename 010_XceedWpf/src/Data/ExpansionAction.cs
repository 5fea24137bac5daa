/*
 * Names four expansion actions: expand, collapse, and their all-groups forms.
 */
namespace Xceed.Wpf.Data
{
  public enum ExpansionAction
  {
    Expand,
    Collapse,
    ExpandAll,
    CollapseAll
  }
}

/*
 * Names four group changes: expand, collapse, expand all, collapse all.
 */
namespace Xceed.Wpf.Data
{
  public enum GroupCollectionChangedAction
  {
    Expand,
    Collapse,
    ExpandAll,
    CollapseAll
  }
}

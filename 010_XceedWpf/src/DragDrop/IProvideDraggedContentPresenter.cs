/*
 * Declares a create, prepare and clear trio for the ContentPresenter that shows the dragged
 * content.
 */
using System.Windows.Controls;

namespace Xceed.Wpf.DragDrop
{
  public interface IProvideDraggedContentPresenter
  {
    ContentPresenter CreateDraggedContentPresenter();
    void PrepareDraggedContentPresenter( ContentPresenter contentPresenter );
    void ClearDraggedContentPresenter( ContentPresenter contentPresenter );
  }
}

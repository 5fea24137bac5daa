/*
 * Declares the callbacks a drop target implements; each receives the shared DragDropContext, and
 * DragOver also receives the mouse position.
 */
namespace Xceed.Wpf.DragDrop
{
  public interface IDropTarget
  {
    bool CanDropElement( DragDropContext dragContext );

    void DragEnter( DragDropContext dragContext );

    void DragOver( DragDropContext dragContext, System.Windows.Point mousePosition );

    void DragLeave( DragDropContext dragContext );

    void Drop( DragDropContext dragContext );
  }
}

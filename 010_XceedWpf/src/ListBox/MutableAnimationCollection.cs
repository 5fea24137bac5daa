using System.Collections.ObjectModel;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// The animations of a MutableStoryboard.
  /// </summary>
  internal class MutableAnimationCollection : ObservableCollection<MutableAnimation>
  {
    internal MutableAnimationCollection( MutableStoryboard parentStoryboard )
    {
      this.ParentStoryboard = parentStoryboard;
    }

    internal MutableStoryboard ParentStoryboard { get; private set; }
  }
}

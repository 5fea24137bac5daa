using System.Windows.Input;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Describes one keyboard navigation: the key, its direction, whether it moves by a page and
  /// whether Ctrl was held when it started.
  /// </summary>
  internal class NavigationInfo
  {
    private NavigationInfo( Key key, bool isForwardScrolling, bool isPageScrolling, bool isCtrlDown )
    {
      this.Key = key;
      this.IsForwardScrolling = isForwardScrolling;
      this.IsPageScrolling = isPageScrolling;
      this.IsCtrlDown = isCtrlDown;
    }

    internal Key Key
    {
      get;
      private set;
    }

    /// <summary>
    /// True for the keys that go toward the end of the items: Down, Right, PageDown and End.
    /// </summary>
    internal bool IsForwardScrolling
    {
      get;
      private set;
    }

    internal bool IsPageScrolling
    {
      get;
      private set;
    }

    internal bool IsCtrlDown
    {
      get;
      private set;
    }

    /// <summary>
    /// Set when the target must be brought into view by a jump rather than by scrolling.
    /// </summary>
    internal bool ForcedBringIntoView
    {
      get;
      set;
    }

    internal static NavigationInfo GetNavigationInfoFromKey( Key key )
    {
      bool isForward = ( key == Key.Down ) || ( key == Key.Right ) || ( key == Key.PageDown ) || ( key == Key.End );
      bool isPage = ( key == Key.PageUp ) || ( key == Key.PageDown );
      bool isCtrlDown = ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control;

      return new NavigationInfo( key, isForward, isPage, isCtrlDown );
    }
  }
}

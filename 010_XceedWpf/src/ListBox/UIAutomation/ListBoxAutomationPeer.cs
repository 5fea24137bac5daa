/*
 * Exposes the list box to UI Automation as a List and builds its children by walking the visual
 * tree. GetChildPeers recurses through visual children and skips item containers that the layout
 * manager reports as out of viewport. It also keeps only the first group header showing the same
 * group as the sticky header. A child with an onscreen peer that is not a scroll viewer peer is
 * added once; any other child is searched further.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using Xceed.Wpf.Toolkit.Core.UIAutomation;

namespace Xceed.Wpf.ListBox.UIAutomation
{
  public class ListBoxAutomationPeer : GenericAutomationPeer
  {
    public ListBoxAutomationPeer( ListBox owner )
      : base( owner )
    {
    }

    protected override AutomationControlType GetAutomationControlTypeCore()
    {
      return AutomationControlType.List;
    }

    protected override List<AutomationPeer> GetChildrenCore()
    {
      var list = new List<AutomationPeer>();
      this.GetChildPeers( base.Owner, list );
      return list;
    }

    private void GetChildPeers( UIElement element, List<AutomationPeer> list )
    {
      var owner = ( ListBox )this.Owner;

      bool stickyHeaderDescendantAdded = false;
      // May be null, in which case no header is filtered out.
      ListBoxContainer container = ( ( ListBox )this.Owner ).Panel.LayoutManager.StickyHeader;

      for( int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount( element ); i++ )
      {
        var child = System.Windows.Media.VisualTreeHelper.GetChild( element, i ) as FrameworkElement;
        if( child == null )
          continue;

        var itemContainer = child as ListBoxItem;
        if( ( itemContainer != null ) && owner.Panel.LayoutManager.IsContainerOutOfViewport( itemContainer, true ) )
          continue;

        var headerContainer = child as ListBoxGroupHeader;

        if( ( headerContainer != null ) && ( container != null ) )
        {
          var stickyDataContext = container.Content as GroupDataContext;
          var headerContent = headerContainer.Content as GroupDataContext;

          // Matching on DataPath makes the sticky copy and the in-list header of the same group
          // yield a single peer; whichever comes first in visual order is kept.
          if( ( stickyDataContext != null ) && ( headerContent != null ) && stickyDataContext.DataPath.Equals( headerContent.DataPath ) )
          {
            if( stickyHeaderDescendantAdded )
              continue;

            stickyHeaderDescendantAdded = true;
          }
        }

        AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement( child );

        // Scroll viewer peers, offscreen peers and missing peers are looked through, so the items
        // inside them appear as direct children of the list.
        if( ( peer != null ) && ( !peer.IsOffscreen() ) && ( !( peer is ScrollViewerAutomationPeer ) ) )
        {
          if( !list.Contains( peer ) )
            list.Add( peer );
        }
        else
          this.GetChildPeers( child, list );
      }
    }
  }
}

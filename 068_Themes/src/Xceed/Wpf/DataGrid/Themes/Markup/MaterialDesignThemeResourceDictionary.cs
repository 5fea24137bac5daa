/*
 * Supplies the base URI for the shared Material Design theme resources. It computes the URI once
 * from this class's assembly and caches it in a static field shared by all instances.
 */
using Xceed.Wpf.DataGrid.Markup;
using System;
using System.ComponentModel;
using System.Threading;

namespace Xceed.Wpf.DataGrid.Themes.Markup
{
  [Browsable( false )]
  [EditorBrowsable( EditorBrowsableState.Never )]
  public sealed class MaterialDesignThemeResourceDictionary : SharedThemeResourceDictionary
  {
    private static Uri s_baseUri = null;

    protected override Uri GetBaseUri()
    {
      if( s_baseUri == null )
      {
        Uri baseUri = this.CreateBaseUri( this.GetType().Assembly );
        // If two threads pass the null check at once, CompareExchange keeps whichever Uri was
        // stored first, so every caller returns the same cached value.
        Interlocked.CompareExchange<Uri>( ref s_baseUri, baseUri, null );
      }

      return s_baseUri;
    }
  }
}

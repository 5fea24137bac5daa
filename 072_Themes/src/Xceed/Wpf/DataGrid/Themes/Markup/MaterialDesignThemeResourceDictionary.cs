/*
 * Supplies the theme dictionary's base URI, building it once from the declaring assembly and
 * caching it in a static field shared by every instance.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Xceed.Wpf.DataGrid.Markup;

namespace Xceed.Wpf.DataGrid.Themes.Markup
{
  [EditorBrowsable( EditorBrowsableState.Never )]
  [Browsable( false )]
  public sealed class MaterialDesignThemeResourceDictionary : SharedThemeResourceDictionary
  {
    private static Uri s_baseUri;

    protected override Uri GetBaseUri()
    {
      if( s_baseUri == null )
      {
        Uri uri = base.CreateBaseUri( base.GetType().Assembly );
        // The URI is stored only if no thread stored one first; otherwise this copy is discarded
        // and the cached value is returned.
        Interlocked.CompareExchange( ref s_baseUri, uri, null );
      }

      return s_baseUri;
    }
  }
}

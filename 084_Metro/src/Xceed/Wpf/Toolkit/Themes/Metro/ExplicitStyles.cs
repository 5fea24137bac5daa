/*
 * Explicit-style dictionary whose one merged type is AllControlsResourceDictionary. Both
 * constructors pass the same list, so the colorMode argument has no effect here.
 */
using System;
using System.Collections.Generic;
using Xceed.Wpf.Themes.Metro;

namespace Xceed.Wpf.Toolkit.Themes.Metro
{
  partial class ExplicitStyles : MetroStylesBase
  {
    internal static readonly List<Type> _mergedDataList = new List<Type>()
    {
      typeof( AllControlsResourceDictionary )
    };

    public ExplicitStyles() : base( _mergedDataList ) { }
    public ExplicitStyles( ColorModeEnum colorMode ) : base( _mergedDataList ) { }

    public override void Initialize() { this.InitializeComponent(); }
  }
}

/*
 * Implicit-style dictionary whose one merged type is ExplicitStyles, forming the chain
 * ImplicitStyles, ExplicitStyles, AllControlsResourceDictionary. The colorMode constructor
 * argument is not used.
 */
using System;
using System.Collections.Generic;
using Xceed.Wpf.Themes.Metro;

namespace Xceed.Wpf.Toolkit.Themes.Metro
{
  partial class ImplicitStyles : MetroStylesBase
  {
    internal static readonly List<Type> _mergedDataList = new List<Type>()
    {
      typeof( ExplicitStyles )
    };

    public ImplicitStyles() : base( _mergedDataList ) { }
    public ImplicitStyles( ColorModeEnum colorMode ) : base( _mergedDataList ) { }

    public override void Initialize() { this.InitializeComponent(); }
  }
}

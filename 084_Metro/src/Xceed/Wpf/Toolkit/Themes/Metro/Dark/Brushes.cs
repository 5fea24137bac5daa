/*
 * Dark brush dictionary: its MergedDataList is empty, so it merges no other dictionaries, both
 * constructors ignore the colour mode, and Initialize loads its content.
 */
using System;
using System.Collections.Generic;
using Xceed.Wpf.Themes.Metro;

namespace Xceed.Wpf.Toolkit.Themes.Metro.Dark
{
  partial class Brushes : MetroStylesBase
  {
    internal static readonly List<Type> MergedDataList = new List<Type>();


    public Brushes()
      : base( MergedDataList )
    {
    }


    public Brushes( ColorModeEnum colorMode )
      : base( MergedDataList )
    {
    }


    public override void Initialize()
    {
      this.InitializeComponent();
    }
  }
}

using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// The groups of one level whose expansion state differs from the level's default
  /// (IsCollapsedByDefault), with the events raised around each change.
  /// </summary>
  internal interface IGroupCollection : ICollection<DataPath>
  {
    bool IsCollapsedByDefault { get; }

    /// <summary>
    /// Whether any group is collapsed; null when that cannot be told from the exceptions alone.
    /// </summary>
    bool? AnyCollapsedGroup { get; }

    void Expand( DataPath item );
    void Collapse( DataPath item );

    event EventHandler<GroupCollectionChangedEventArgs> CollectionChanging;
    event EventHandler<GroupCollectionChangedEventArgs> CollectionChanged;
  }
}

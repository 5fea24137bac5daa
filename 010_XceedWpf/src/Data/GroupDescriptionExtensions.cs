/*
 * Maps group descriptions to the property names they group on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

namespace Xceed.Wpf.Data
{
  internal static class GroupDescriptionExtensions
  {
    /// <summary>
    /// The names are produced lazily as the result is enumerated, so an unsupported description
    /// throws only when it is reached.
    /// </summary>
    internal static IEnumerable<string> GetPropertyNames( this IEnumerable<GroupDescription> collection )
    {
      foreach( var groupDescription in collection )
      {
        yield return groupDescription.GetPropertyName();
      }
    }

    internal static string GetPropertyName( this GroupDescription groupDescription )
    {
      if( groupDescription is PropertyGroupDescription )
        return ( ( PropertyGroupDescription )groupDescription ).PropertyName;

      if( groupDescription is DataGroupDescription )
        return ( ( DataGroupDescription )groupDescription ).PropertyName;

      // Only the two types checked above are handled; any other GroupDescription throws
      // ArgumentException.
      throw new ArgumentException( "The specified groupDescription must be a PropertyGroupDescription or DataGroupDescription instance.", "groupDescription" );
    }
  }
}

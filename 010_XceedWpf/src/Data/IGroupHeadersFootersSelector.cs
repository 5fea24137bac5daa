using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Chooses the headers and footers shown around each group, and the groups whose headers or
  /// footers differ from the rest.
  /// </summary>
  internal interface IGroupHeadersFootersSelector
  {
    bool HasHeaders( DataPath dataPath );
    bool HasFooters( DataPath dataPath );

    IEnumerable<object> GetHeaders( DataPath dataPath );
    IEnumerable<object> GetFooters( DataPath dataPath );

    IEnumerable<DataPath> GetExceptionHeaders();
    IEnumerable<DataPath> GetExceptionFooters();
  }
}

using System.Collections.Generic;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Chooses the statistics functions calculated for each group.
  /// </summary>
  internal interface IGroupStatFunctionsSelector
  {
    IEnumerable<StatFunction> GetStatFunctions( DataPath groupPath );
  }
}

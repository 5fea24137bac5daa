/*
 * Result type that carries no data beyond what DataEnumeratorResult provides.
 */
using Xceed.Wpf.Data;

namespace Xceed.Wpf.Data
{
  internal class ResetResult : DataEnumeratorResult
  {
    public ResetResult()
    {
    }
  }
}

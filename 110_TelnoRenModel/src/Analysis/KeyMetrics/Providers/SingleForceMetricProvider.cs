/*
 * Builds force metrics from the first force plate in a take's data view and raises busy only
 * around ExtractRawForces. It throws ArgumentException when the view has no force plate.
 */
using System.Linq;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.KeyMetrics.Providers
{
  public sealed class SingleForceMetricProvider : BaseForceMetricProvider
  {
    public SingleForceMetricProvider(ITakeDataView dataView)
    {
      var firstForcePlate = dataView.ForceWithLayout.FirstOrDefault();

      if (firstForcePlate == null)
      {
        throw new System.ArgumentException("No force plate data found.");
      }

      IsBusySubject.OnNext(true);
      ExtractRawForces(firstForcePlate);
      IsBusySubject.OnNext(false);
    }

    public override string ProviderId => "Force";
  }
}

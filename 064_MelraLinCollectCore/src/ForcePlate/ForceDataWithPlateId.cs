/*
 * Pairs a force-sample payload with the plate identifier and an optional layout device id, in one
 * variant for ForceSampleV2List and one for ForceData. The payload and plate id are checked at
 * construction. Only the ForceData variant can be converted implicitly to a ForcePlateIdentifier.
 */
using System;

namespace MelraLin.Collect.Core.ForcePlate
{
  public class ForceDataV2WithPlateId
  {
    public ForceSampleV2List ForceData { get; }
    public string ForcePlateId { get; }
    public string LayoutDeviceId { get; }

    public ForceDataV2WithPlateId(
      ForceSampleV2List forceData,
      string forcePlateId,
      string layoutDeviceId)
    {
      ForceData = forceData ?? throw new ArgumentNullException(nameof(forceData));
      ForcePlateId = forcePlateId ?? throw new ArgumentNullException(nameof(forcePlateId));
      // The layout device id is not validated and may be null.
      LayoutDeviceId = layoutDeviceId;
      // A null plate id has already thrown above, so only empty or whitespace ids reach this
      // point, and those get the fixed placeholder.
      if (string.IsNullOrWhiteSpace(ForcePlateId))
      {
        ForcePlateId = "ForcePlateIdentifier-NotSet";
      }
    }
  }

  public class ForceDataWithPlateId
  {
    public ForceData ForceData { get; }
    public string ForcePlateId { get; }
    public string LayoutDeviceId { get; }

    public ForceDataWithPlateId(
      ForceData forceData,
      string fpDataForcePlateId,
      string fpDataLayoutDeviceId)
    {
      ForceData = forceData ?? throw new ArgumentNullException(nameof(forceData));
      ForcePlateId = fpDataForcePlateId ?? throw new ArgumentNullException(nameof(fpDataForcePlateId));
      LayoutDeviceId = fpDataLayoutDeviceId;
      if (string.IsNullOrWhiteSpace(ForcePlateId))
      {
        ForcePlateId = "ForcePlateIdentifier-NotSet";
      }
    }

    /// <summary>
    /// Combines the stored plate id with the plate type read from the wrapped ForceData; passing a
    /// null instance throws NullReferenceException.
    /// </summary>
    public static implicit operator ForcePlateIdentifier(ForceDataWithPlateId v)
    {
      return new ForcePlateIdentifier(v.ForcePlateId, v.ForceData.ForcePlateType);
    }
  }
}

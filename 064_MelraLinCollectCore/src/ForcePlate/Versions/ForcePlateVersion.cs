/*
 * Abstract base describing a force plate model and its measuring device. The version number and
 * data version are fixed at construction. Names, manufacturers and dimensions are set by
 * subclasses.
 */
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions
{
  public abstract class ForcePlateVersion : IForcePlateVersion
  {
    protected ForcePlateVersion(int version, ForcePlateDataVersion dataVersion)
    {
      Version = version;
      DataVersion = dataVersion;
    }

    public int Version { get; protected set; }

    /// <summary>
    /// MeasurementDeviceName is derived from this value, so setting it changes the reported name
    /// too.
    /// </summary>
    public ForcePlateDeviceType MeasurementDeviceType { get; protected internal set; }
    public string MeasurementDeviceRevision { get; protected set; }
    public string MeasurementDeviceName => StringEnum.GetStringValue(MeasurementDeviceType);
    public string MeasurementDeviceManufacturer { get; protected set; }

    public string ForcePlateName { get; protected set; }
    public string ForcePlateManufacturer { get; protected set; }
    public Length Width { get; protected set; }
    public Length Length { get; protected set; }
    public Length Height { get; protected set; }
    /// <summary>
    /// The area is built from Width and Length only and is computed again on each read.
    /// </summary>
    public Length2d TotalArea => new Length2d(Width, Length);

    public ForcePlateDataVersion DataVersion { get; }
  }
}

/*
 * Describes a force plate hardware version: the identity of the measuring device, the plate's name
 * and maker, its size as UnitsNet lengths, its total area and its data version. A derived
 * interface adds seven Length2d positions named after the plate's corners and edges.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions {
    public interface IForcePlateVersion {
        int                     Version                     { get; }
        ForcePlateDeviceType    MeasurementDeviceType       { get; }
        string                  MeasurementDeviceRevision   { get; }
        string                  MeasurementDeviceName       { get; }
        string                  MeasurementDeviceManufacturer{ get; }
        string                  ForcePlateName              { get; }
        string                  ForcePlateManufacturer      { get; }
        Length                  Width                       { get; }
        Length                  Length                      { get; }
        Length                  Height                      { get; }
        Length2d                TotalArea                   { get; }

        ForcePlateDataVersion DataVersion { get; }
    }

    /// <summary>
    /// Z positions are given per corner, X for the front and the back, and Y once for the middle,
    /// seven in all.
    /// </summary>
    public interface IForcePlateVersion1Or2 : IForcePlateVersion {
        Length2d FrontLeftZ { get; }
        Length2d FrontRightZ { get; }

        Length2d BackLeftZ { get; }
        Length2d BackRightZ { get; }
        
        Length2d FrontX { get; }
        Length2d BackX { get; }
        
        Length2d MiddleY { get; }
    }
}

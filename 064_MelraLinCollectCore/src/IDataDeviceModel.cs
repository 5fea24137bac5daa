/*
 * Sets the shape of a data device model: connected and enabled flags, a type name and a type, with
 * ReactiveUI notification and disposal.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using ReactiveUI;

namespace MelraLin.Collect.Core {
    public interface IDataDeviceModel : IReactiveObject, IEquatable<IDataDeviceModel>, IDisposable {
        bool                IsConnected   { get; }
        bool                IsEnabled     { get; set; }
        string              DeviceTypeName{ get; }
        DeviceType          DeviceType    { get; }
    }
}

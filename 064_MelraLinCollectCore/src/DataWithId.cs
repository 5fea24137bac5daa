/*
 * Pairs a payload with the identifier of the device that produced it and an optional layout id,
 * throwing ArgumentNullException at construction when the payload or device id is null.
 */
using System;

namespace MelraLin.Collect.Core
{
    public abstract class DataWithId<TId, TData>
    {
        protected DataWithId(TData data, TId deviceId, string layoutId)
        {
            var localData = data;
            if (localData == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            Data = localData;
            var localDeviceId = deviceId;
            if (localDeviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }
            DeviceId = localDeviceId;
            // LayoutId is not checked and may be null.
            LayoutId = layoutId;

        }

        public TData Data { get; }

        public TId DeviceId { get; }

        public string LayoutId { get; }
    }
}

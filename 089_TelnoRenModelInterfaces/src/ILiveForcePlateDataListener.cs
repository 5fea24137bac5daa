/*
 * Disposable receiver of live force plate data, which gets a left-handed flag with each delivery.
 */
using System;

namespace TelnoRen.Model.Interfaces
{
    public interface ILiveForcePlateDataListener : IDisposable
    {
        void ForcePlateDataArrived(IForcePlateData data, bool isLeftHanded);
    }
}

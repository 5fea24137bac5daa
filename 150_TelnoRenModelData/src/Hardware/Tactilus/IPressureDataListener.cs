/*
 * Defines a disposable receiver that gets pressure samples through a callback.
 */
using TelnoRen.Collect.Interfaces;
using System;
namespace TelnoRen.Model.Data.Hardware.Tactilus
{
    public interface IPressureDataListener : IDisposable
    {
        void TactilusDataArrived(IPressureSample data);
    }
}

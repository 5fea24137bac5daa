/*
 * Callback a consumer implements to receive each pressure sample as it becomes ready.
 */
namespace TelnoRen.Collect.Interfaces
{
    public interface IPressurePadListener
    {
        void DataReady(IPressureSample rawData);
    }
}

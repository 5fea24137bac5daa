/*
 * Buffer callbacks for each data item, plus measurement start and stop.
 */
namespace MelraLin.Collect.Core
{
    public interface IDataDeviceBuffer<T>
    {
        void OnDataReceived(T data);
        void OnMeasureStart();
        void OnMeasureStop();
    }
}

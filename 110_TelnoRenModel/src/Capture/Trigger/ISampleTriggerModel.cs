/*
 * Disposable trigger source that is fed batches of samples through DataReceived. Because T is
 * contravariant, a model for a base sample type can stand in for a model of a derived type.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Model.Capture.Trigger
{
    public interface ISampleTriggerModel<in T> : IDisposable, ITriggerSource
        where T : ITimeSample
    {
        void DataReceived(IEnumerable<T> data);
    }
}

/*
 * Receiver of live pressure pad callbacks for raw frames, stance samples and base stance changes,
 * each of which comes with a left-handed flag.
 */
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Model.Interfaces
{
    public interface ILivePressurePadDataListener
    {
        void OnPressureDataFrameReceived(IPressureSample frame, bool isLeftHanded);
        void OnStanceSampleReceived(IStanceInfo stance, bool isLeftHanded);
        void OnBaseStanceChanged(IStanceInfo baseStance, bool isLeftHanded);
    }
}

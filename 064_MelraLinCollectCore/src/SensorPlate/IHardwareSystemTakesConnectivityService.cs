/*
 * Connectivity service that merges the pressure pad, force plate and video connectivity contracts
 * and adds test takes. It exposes Takes as an observable list. SelectedTake is set directly, by
 * index through SetTake, or by plate version and swing type through FindAndSelectMatchingTake.
 */
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using ReactiveUI;
using TelnoRen.Collect.HardwareVersions;
using Splat;

namespace MelraLin.Collect.Core.SensorPlate;

public interface IHardwareSystemTakesConnectivityService : IPressurePadConnectivityService, IForcePlateConnectivityService, IHardwareSystemConnectivityServiceVideo
{
    TestTakeInfo SelectedTake { get; set; }
    IObservableList<TestTakeInfo> Takes { get; }
    void SetTake(int index);
    void FindAndSelectMatchingTake(int motionPlateVersion, TestTakeSwingType takeSwingType);
    void AddTake(TestTakeInfo take);
}

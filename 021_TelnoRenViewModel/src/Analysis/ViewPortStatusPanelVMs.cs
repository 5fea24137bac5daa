/*
 * Creates and owns one status-panel view model for viewport A and one for viewport B. The
 * constructor gets the shared models and services once and passes the same instances to both
 * panels. Only the viewport value and the keyed bodyweight and change-student view models differ
 * between the two. Dispose hands disposal on to both panels.
 */
using Autofac.Features.AttributeFilters;

using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Rx;

using ReactiveUI;

using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;


namespace TelnoRen.ViewModel.Analysis;

/// A container class containing the ViewModels for the ViewPortStatusPanel's for Viewport A and B
/// This class allows for multiple ViewportStatus Panel components to be created so that the ViewPTortStatusPanels can be trasitory when sitting on a disconnected playback
///         For example, in the SummaryDetailsDialog we need 5 different ViewPortStatusPanels to correctly display the golfers and swings, so this contain class allows for that.
public sealed class ViewPortStatusPanelVMs : ReactiveObject, IViewPortStatusPanelVMs
{
    /// <summary>
    /// Autofac's KeyFilter attribute makes the container resolve the registration keyed with that
    /// viewport. So bodyweightA and changeStudentViewportA belong to A, and the B parameters to B;
    /// mixing them up would feed one viewport's data into the other panel.
    /// </summary>
    public ViewPortStatusPanelVMs(IWorkModel workModel,
                                  ILicensedProductModel productModel,
                                  IPlaybackModel playbackModel,
                                  IUnitOfWork unitOfWork,
                                  ISystemStateModel systemStateModel,
                                  IActiveStudentService activeStudentService,
                                  ISportActivityModel sportActivityModel,
                                  ISchedulers  schedulers,
                                  IGolfClubsVM golfClubsVM,
                                  [KeyFilter(ViewPort.A)] IBodyweightViewPortVM bodyweightA,
                                  [KeyFilter(ViewPort.B)] IBodyweightViewPortVM bodyweightB,
                                  [KeyFilter(ViewPort.A)] IChangeStudentViewPortStatusPanelVM changeStudentViewportA,
                                  [KeyFilter(ViewPort.B)] IChangeStudentViewPortStatusPanelVM changeStudentViewportB
                                 )

    {
        // The viewport passed here is TelnoRen.Model.Interfaces.ViewPort, not the domain ViewPort
        // alias used in the KeyFilter attributes. The argument order also differs from this
        // constructor's parameter order, so match arguments by position against
        // ViewPortStatusPanelVM when editing.
        ViewPortA = new ViewPortStatusPanelVM(workModel,
                                              activeStudentService,
                                              systemStateModel,
                                              TelnoRen.Model.Interfaces.ViewPort.A,
                                              productModel,
                                              sportActivityModel,
                                              playbackModel,
                                              unitOfWork,
                                              schedulers,
                                              golfClubsVM,
                                              bodyweightA,
                                              changeStudentViewportA
                                             );

        // Same arguments as for A except the viewport value and the B-keyed view models; the work
        // model, unit of work, schedulers and golf clubs view model are passed to both panels.
        ViewPortB = new ViewPortStatusPanelVM(workModel,
                                              activeStudentService,
                                              systemStateModel,
                                              TelnoRen.Model.Interfaces.ViewPort.B,
                                              productModel,
                                              sportActivityModel,
                                              playbackModel,
                                              unitOfWork,
                                              schedulers,
                                              golfClubsVM,
                                              bodyweightB,
                                              changeStudentViewportB
                                             );
    }

    /// <summary>
    /// Both panel properties are set only in the constructor and have no setter, so a caller
    /// holding either panel keeps the same instance for this container's lifetime.
    /// </summary>
    public IViewPortStatusPanelVM ViewPortA { get; }

    public IViewPortStatusPanelVM ViewPortB { get; }

    /// <summary>
    /// Disposes only the two panels this object created; this method itself does not dispose any of
    /// the injected models, services or keyed view models.
    /// </summary>
    public void Dispose()
    {
        ViewPortA?.Dispose();
        ViewPortB?.Dispose();
    }
}

/*
 * Builds an AssessmentVM with fakes for the models it uses and null for the child view models it
 * only holds. It then raises SystemStateChanged with Capture on the faked system state model. The
 * test checks that the analysis mode VM is set to Buffering and that the state model records no
 * StopCapture call. The capture model's state stream and the latest active capture never emit, so
 * the raised event alone decides the outcome.
 */
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Assessment;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Platform;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// The assessment screen (AssessmentVM) follows the work model's and the system state's events; the models are recording doubles.
/// </summary>
public sealed class AssessmentVMTests
{
    [Fact]
    public void CaptureStarted_PutsAnalysisInBuffering_AndKeepsTheCapture()
    {
        // The shared view-model test environment is set up before any view model is built.
        VmTestEnvironment.Init();
        var state = Fake.Of<ISystemStateModel>();
        var analysisMode = Fake.Of<IAnalysisModeVM>();
        // The child view models are only held (the recording view model is subscribed to).
        using var vm = new AssessmentVM(Fake.Of<IAssessmentModel>(), Fake.Of<IWorkModel>(), state, Fake.Of<IPlaybackModel>(), null!,
            Fake.Of<ISettingsModel>(), null!, null!, null!, null!, Fake.Of<IRecordingVM>(), null!, null!, null!, null!, null!, null!, null!, null!,
            analysisMode, new ImmediateSchedulers(), Fake.Of<IActiveStudentService>(), Fake.Of<IDebugViewFactory>(),
            Fake.Of<ICaptureModel>(("CurrentState", Observable.Never<CaptureModelState>().CastToNonBlocking())),
            Fake.Of<IActiveCaptureModel>(("LatestActiveCapture", Observable.Never<ITakeCaptureJob>())));

        // Fake.Of(state) returns the double's recording handle, through which the event is raised.
        Fake.Of(state).Raise("SystemStateChanged", SystemStateEnum.Capture);

        Assert.Equal(AnalysisModeEnum.Buffering, analysisMode.Mode);
        // The state double's recorded calls are searched by name.
        Assert.DoesNotContain(Fake.Of(state).Calls, c => c.Name == "StopCapture");
    }
}

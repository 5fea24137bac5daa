/*
 * Playback-mode viewport view model that holds a subscription group and an optional frame
 * subscription, and releases them once on Dispose before disposing the base.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Threading;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public sealed class MotionCaptureViewPortPlaybackVM : MotionCaptureViewPortBaseVM {
    public override void Dispose() {
        // Later Dispose calls return at once after the first completes.
        if (_isDisposed) return;

        try {
            _cds.Dispose();
            _motionCaptureDataSub?.Dispose();
        } finally {
            // The finally block still disposes the base and sets the flag when a subscription's
            // Dispose throws.
            base.Dispose();
            _isDisposed = true;
        }
    }

    private bool _isDisposed = false;
    private readonly DisposableGroup _cds;
    private IDisposable? _motionCaptureDataSub;
}

/*
 * Reports a countdown trigger that is mid-countdown, with fixed text and flags and a settable time
 * left.
 */
using System;
using System.Windows.Input;
using MelraLin.Utils.Types.Extensions;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Dispose does nothing, because the class holds no resources.
    /// </summary>
    public sealed class CaptureCountdownTriggerDesignVM : ICaptureCountdownTriggerVM
    {
        public void Dispose()
        { }

        public bool CanTrigger { get; set; } = true;

        public string ButtonText { get; } = "Start Countdown";
        /// <summary>
        /// Fixed to true, so the counting-down state is always the one presented.
        /// </summary>
        public bool IsCountingDown { get; } = true;
        public TimeSpan CountdownTimeLeft { get; set; } = 5.s();

        public bool ShowCountdownTimeLeft { get; set; } = true;
        public bool ShowCountdownTriggerButton { get; set; } = true;
        public ICommand CountdownTriggerCommand { get; set; }
    }
}

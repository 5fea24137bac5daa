/*
 * Implements ICameraSettingsEntryLocalToneMapVM. The preset, algorithm, debug mode and Enable are
 * settable auto-properties, while the eleven float entries are getter-only and never initialized,
 * so each of them reads null.
 */
using System.Windows.Input;
using MelraLin.Video.Core;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CameraSettingsEntryLocalToneMapDesignVM : ICameraSettingsEntryLocalToneMapVM
    {
        /// <summary>
        /// Preset, Algorithm and DebugMode are independent here: choosing a preset does not change
        /// Algorithm or any of the float entries.
        /// </summary>
        public VideoLocalToneMapFilter.Preset Preset
        {
            get;
            set;
        }
        public VideoLocalToneMapFilter.Mode Algorithm
        {
            get;
            set;
        }
        public VideoLocalToneMapDebugModeEnum DebugMode
        {
            get;
            set;
        }
        /// <summary>
        /// A getter-only auto-property like this can only get a value in a constructor or
        /// initializer of this class, and there is neither, so views that bind to it see null.
        /// </summary>
        public SettingsEntryFloatVM BaseRadiusPx
        {
            get;
        }
        public SettingsEntryFloatVM Strength
        {
            get;
        }
        public SettingsEntryFloatVM DetailContrast
        {
            get;
        }
        public SettingsEntryFloatVM ShadowBoost
        {
            get;
        }
        public SettingsEntryFloatVM HighlightCompress
        {
            get;
        }
        public SettingsEntryFloatVM MidtonePivot
        {
            get;
        }
        public SettingsEntryFloatVM EdgeStop
        {
            get;
        }
        public SettingsEntryFloatVM SecondaryRadiusPx
        {
            get;
        }
        public SettingsEntryFloatVM MultiScaleMix
        {
            get;
        }
        public SettingsEntryFloatVM GuidedEpsilon
        {
            get;
        }
        public SettingsEntryFloatVM LocalVsGlobalBalance
        {
            get;
        }
        public bool Enable
        {
            get;
            set;
        }
        /// <summary>
        /// The public setter lets a caller attach a command after construction; until then it is
        /// null.
        /// </summary>
        public ICommand ResetToDefaultsCommand
        {
            get;
            set;
        }
    }
}

/*
 * Wraps the per-foot force vector option of the force vector model for binding. IsActive reads and
 * writes the model's ShowForcesPerFoot flag, LeftColor and RightColor read and write its front and
 * back vector colours, and IsEnabled follows the model's availability stream. IsChecked is local
 * state seeded from ShowForcesPerFoot. Checking it unchecks the parent's ForcesCombined entry, and
 * it is cleared whenever the model's flag turns off. Subscriptions are held in _cds until Dispose.
 */
using System;
using System.Windows.Media;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.ForceVectors;
using MelraLin.Utils;

// ReSharper disable once CheckNamespace

namespace TelnoRen.ViewModel.Analysis.ForceVectors
{
    public sealed class ForcesPerFootVM : ReactiveObject, IForcesPerFootVM
    {
        private bool _isDisposed;

        private bool _isChecked;

        private readonly ObservableAsPropertyHelper<bool> _isEnabledObs;

        private readonly IForceVectorModel _forceVectorModel;
        private readonly IForceVectorSettingsVM _parent;
        private readonly System.Reactive.Disposables.CompositeDisposable _cds = new ();

        /// <summary>
        /// ForcesPerFootVM
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="forceVectorModel">forceVectorModel</param>
        public ForcesPerFootVM(IForceVectorSettingsVM parent, IForceVectorModel forceVectorModel)
        {
            _parent = parent;
            _forceVectorModel = forceVectorModel;

            _isChecked = _forceVectorModel.ShowForcesPerFoot.Value;

            // IsEnabled has no setter and only reflects the latest value pushed by the model's
            // availability stream.
            _isEnabledObs = forceVectorModel.IsForcesPerFootAvailable
                .ToProperty(this, vm => vm.IsEnabled)
                .AddTo(_cds);

            _forceVectorModel.ShowForcesPerFoot
                .Subscribe(show =>
                    {
                        // Turning the model flag off from anywhere, not only through IsActive,
                        // drops the check. Both notifications are raised on every emission so
                        // bindings reread the model-backed IsActive.
                        if (!show)
                        {
                            IsChecked = false;
                        }
                        this.RaisePropertyChanged("IsActive");
                        this.RaisePropertyChanged("IsChecked");
                    })
                .AddTo(_cds);
        }

        /// <summary>
        /// IsActive
        /// </summary>
        public bool IsActive
        {
            get => _forceVectorModel.ShowForcesPerFoot.Value;
            set
            {
                // If this option is on and the combined option is off, every write is ignored,
                // because turning this one off would leave no force display. It can only be
                // switched off after ShowForcesCombined is on.
                if (!_forceVectorModel.ShowForcesCombined.Value && IsActive)
                {
                    // we don't want both to be off, so turn only if at least one is on
                    return;
                }

                // Deactivating also clears the check before the model is told.
                if (!value)
                {
                    IsChecked = false;
                }
                _forceVectorModel.SetShowForcesPerFoot(value);
                this.RaisePropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// IsChecked
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (value)
                {
                    // Clearing the field first makes RaiseAndSetIfChanged see a change, so
                    // checking an already checked item still notifies. It also unchecks the
                    // combined entry, so checking this one unchecks the other.
                    _isChecked = false;
                    _parent.ForcesCombined.IsChecked = false;
                }

                this.RaiseAndSetIfChanged(ref _isChecked, value, "IsChecked");
                this.RaisePropertyChanged("Color");
            }
        }

        /// <summary>
        /// IsEnabled
        /// </summary>
        public bool IsEnabled => _isEnabledObs.Value;

        /// <summary>
        /// LeftColor
        /// </summary>
        public Color LeftColor
        {
            // Left maps to the model's front colour, matching the front vector that the video view
            // models anchor at the left foot centre.
            get => _forceVectorModel.VectorFrontColor.Value;
            set
            {
                _forceVectorModel.SetVectorFrontColor(value);
                this.RaisePropertyChanged("LeftColor");
            }
            
        }

        /// <summary>
        /// RightColor
        /// </summary>
        public Color RightColor
        {
            // Right maps to the back colour, matching the back vector anchored at the right foot
            // centre.
            get => _forceVectorModel.VectorBackColor.Value;
            set
            {
                _forceVectorModel.SetVectorBackColor(value);
                this.RaisePropertyChanged("RightColor");
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing. The finally block marks the object disposed even if
            // releasing a subscription throws.
            if (_isDisposed) return;

            try
            {
                _cds?.Dispose();
                _isEnabledObs?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        #endregion
    }
}

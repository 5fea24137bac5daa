/*
 * Keeps the pressure-distribution display settings in step with the settings model in both
 * directions. Arrow size, colour and the show flag are read from the model's observables into
 * cached properties, and their setters only forward to the model, so a new value appears only once
 * the model publishes it back. Transparency is edited through an integer settings entry that
 * reports each change to ValueChanged, which passes it on to the model.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System;
using System.Reactive.Linq;
using TelnoRen.Utilities;
using ReactiveUI;
using System.Windows.Media;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution
{
    /// <summary>
    /// Settings for PressureDistribution visualizations (contact marks / arrows) displayed on the video view ports.
    /// </summary>
    public sealed class PressureDistributionSettingsVM : ReactiveObject ,
        IHandleValueChangedHandler<int, string>, 
        IPressureDistributionSettingsVM
    {
        /// <summary>
        /// Set once Dispose has run, so repeated calls do nothing.
        /// </summary>
        private bool _isDisposed;

        #region IPressureDistributionSettingsModel variables

        /// <summary>
        /// The single source for every setting exposed here; this view model also disposes it.
        /// </summary>
        private readonly IPressureDistributionSettingsModel _pressureDistributionSettingsModel;

        #endregion

        #region Public properties

        private const string TransparencyKey = "Transparency";
        /// <summary>
        /// Holds the latest size the model published; ArrowSize reads from here, not from anything
        /// its setter stored.
        /// </summary>
        private readonly ObservableAsPropertyHelper<DataVisualsArrowSizeEnum> _arrowSize;
        public DataVisualsArrowSizeEnum ArrowSize
        {
            get => _arrowSize.Value;
            // Stores nothing and raises no change itself; the getter changes only after the
            // model's Size stream emits the new value.
            set => _pressureDistributionSettingsModel.SetSize(value);
        }
        private readonly ObservableAsPropertyHelper<Color> _color;
        public Color Color
        {
            get => _color.Value;
            // Converted to the model's colour type on write and back with ToWindowsColor on read,
            // so a round trip goes through both conversions.
            set => _pressureDistributionSettingsModel.SetColor(value.FromWindowsColor());
        }
        /// <summary>
        /// Plain auto-property with no change notification and no link to the model.
        /// </summary>
        public bool IsColorToggleButtonChecked { get; set; }

        private readonly ObservableAsPropertyHelper<bool> _showPressureDistribution;

        public bool ShowPressureDistribution
        {
            get => _showPressureDistribution.Value;
            set => _pressureDistributionSettingsModel.SetShowPressureDistribution(value);
        }

        #endregion

        #region Construction

        public PressureDistributionSettingsVM(IPressureDistributionSettingsModel pressureDistributionSettingsModel)
        {
            _pressureDistributionSettingsModel = pressureDistributionSettingsModel ?? throw new ArgumentNullException(nameof(pressureDistributionSettingsModel));

            // Each helper subscribes to its model stream and raises change notification for the
            // named property whenever that stream emits.
            _arrowSize = _pressureDistributionSettingsModel.Size
                .ToProperty(this, x => x.ArrowSize);

            _color = _pressureDistributionSettingsModel.Color.Select(x => x.ToWindowsColor())
                .ToProperty(this, x => x.Color);

            _showPressureDistribution = _pressureDistributionSettingsModel.ShowPressureDistribution
                         .ToProperty(this, x => x.ShowPressureDistribution);


            // Passing this as the handler makes edits to the entry call ValueChanged with
            // TransparencyKey as the tag; the entry starts from the model's current transparency,
            // is limited to 0 to 100 and shows, for example, 40 as "40 %".
            Transparency = new SettingsEntryIntVM<string>(this, TransparencyKey)
            {
                Min = 0,
                Max = 100,
                Value = _pressureDistributionSettingsModel.Transparency.Value,
                FormatString = "{0} %"
            };
        }

        #endregion

        #region Public methods

        public void Dispose()
        {
            if (_isDisposed) return;

            // The flag is set in finally, so if one of these Dispose calls throws, a later Dispose
            // call still returns at once instead of running again.
            try
            {
                _arrowSize.Dispose();
                _color.Dispose();
                _showPressureDistribution.Dispose();
                
                _pressureDistributionSettingsModel?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        #endregion

        #region IHandleValueChangedHandler overrides

        public SettingsEntryIntVM Transparency { get; }

        /// <summary>
        /// Routes a value from a settings entry by its tag; the updating flag is not used here.
        /// </summary>
        public void ValueChanged(int value, string tag, bool updating)
        {
            switch (tag)
            {
                case TransparencyKey:
                    _pressureDistributionSettingsModel.SetTransparency(value);
                    break;
                default:
                    // Any tag other than TransparencyKey is rejected, so a new entry that shares
                    // this handler needs its own case.
                    throw new ArgumentOutOfRangeException(nameof(tag));
            }
        }

        #endregion
    }
}

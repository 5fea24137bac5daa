using System.CodeDom.Compiler;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Helpers;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Station;

namespace MelraLin.WpfFramework.Controls
{
    /// <summary>
    /// Indicator glyph for a <see cref="CalibrationStaleness"/> value.
    /// </summary>
    public sealed partial class CalibrationStalenessIndicator : UserControl
    {
        public static readonly DependencyProperty StalenessProperty = For<CalibrationStalenessIndicator>.Register(
            c => c.Staleness,
            defaultValue: default(CalibrationStaleness),
            OnStalenessChanged);

        public static readonly DependencyProperty AccessibleNameProperty = For<CalibrationStalenessIndicator>.Register(
            c => c.AccessibleName,
            defaultValue: (string)null,
            OnAccessibleNameChanged);

        public static readonly DependencyProperty AccessibleHelpTextProperty = For<CalibrationStalenessIndicator>.Register(
            c => c.AccessibleHelpText,
            defaultValue: (string)null);

        public CalibrationStalenessIndicator()
        {
            InitializeComponent();
        }

        public CalibrationStaleness Staleness
        {
            get => (CalibrationStaleness)GetValue(StalenessProperty);
            set => SetValue(StalenessProperty, value);
        }

        /// <summary>
        /// Localized name. Required for accessibility. Bind to a resource
        /// derived from <see cref="CalibrationStaleness"/> — never hardcode text.
        /// </summary>
        public string AccessibleName
        {
            get => (string)GetValue(AccessibleNameProperty);
            set => SetValue(AccessibleNameProperty, value);
        }

        /// <summary>Optional help text; falls back to <see cref="AccessibleName"/> when not set.</summary>
        public string AccessibleHelpText
        {
            get => (string)GetValue(AccessibleHelpTextProperty);
            set => SetValue(AccessibleHelpTextProperty, value);
        }

        /// <summary>
        /// Re-syncs help text when the state changes, in case the bound name arrived before help
        /// text was cleared.
        /// </summary>
        private static void OnStalenessChanged(
            CalibrationStalenessIndicator owner,
            DependencyPropertyChangedEventArgs<CalibrationStaleness> args)
        {
            // AccessibleHelpText tracks AccessibleName unless explicitly overridden.
            if (string.IsNullOrEmpty(owner.AccessibleHelpText))
                owner.SetCurrentValue(AccessibleHelpTextProperty, owner.AccessibleName);
        }

        private static void OnAccessibleNameChanged(
            CalibrationStalenessIndicator owner,
            DependencyPropertyChangedEventArgs<string> args)
        {
            // A missing name is only logged, never thrown, so the control still renders.
            if (string.IsNullOrEmpty(args.NewValue))
                Log.Present.Warn("CalibrationStalenessIndicator.AccessibleName is required for accessibility. Set a localized label on every usage site.");

            // Help text copies the new name while empty or while it still holds a copied name,
            // so it keeps following name changes until explicitly overridden.
            if (string.IsNullOrEmpty(owner.AccessibleHelpText)
                || DependencyPropertyHelper.GetValueSource(owner, AccessibleHelpTextProperty).IsCurrent)
                owner.SetCurrentValue(AccessibleHelpTextProperty, args.NewValue);
        }
    }
}

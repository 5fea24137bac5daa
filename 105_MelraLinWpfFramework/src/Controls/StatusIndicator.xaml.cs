using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Helpers;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Station;

namespace MelraLin.WpfFramework.Controls
{
    /// <summary>
    /// Severity-coded status glyph. Renders one of six shapes from a shared alphabet keyed by
    /// severity. Color alone is never the only carrier of meaning — each severity has a
    /// distinguishing shape (filled dot, diamond, ring, filled circle, X-cross, double-diamond).
    /// Ring stroke (not fill) keeps Info visually subordinate to the other marks.
    /// </summary>
    public sealed partial class StatusIndicator : UserControl
    {
        /// <summary>
        /// Defaults to Ready, unlike SeverityBanner, which defaults to Info.
        /// </summary>
        public static readonly DependencyProperty SeverityProperty =
            For<StatusIndicator>.Register(c => c.Severity, StatusSeverity.Ready);

        public static readonly DependencyProperty SizeProperty =
            For<StatusIndicator>.Register(c => c.Size, 8.0);

        /// <summary>
        /// WPF does not run the change callback for the default value. An indicator whose name is
        /// never set therefore logs no warning; only setting it to null or empty does.
        /// </summary>
        public static readonly DependencyProperty AccessibleNameProperty =
            For<StatusIndicator>.Register(
                c => c.AccessibleName,
                null,
                OnAccessibleNameChanged);

        public static readonly DependencyProperty AccessibleHelpTextProperty =
            For<StatusIndicator>.Register(c => c.AccessibleHelpText, null);

        public StatusIndicator() => InitializeComponent();

        /// <summary>Severity drives the shape and the semantic color.</summary>
        public StatusSeverity Severity { get => (StatusSeverity)GetValue(SeverityProperty); set => SetValue(SeverityProperty, value); }

        /// <summary>Glyph font size — all shapes scale from the same font token.</summary>
        public double Size { get => (double)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }

        /// <summary>Screen-reader label. Required by host — empty triggers a warning.</summary>
        public string AccessibleName { get => (string)GetValue(AccessibleNameProperty); set => SetValue(AccessibleNameProperty, value); }

        public string AccessibleHelpText { get => (string)GetValue(AccessibleHelpTextProperty); set => SetValue(AccessibleHelpTextProperty, value); }

        private static void OnAccessibleNameChanged(
            StatusIndicator owner,
            DependencyPropertyChangedEventArgs<string> args)
        {
            if (string.IsNullOrEmpty(args.NewValue))
            {
                Log.Present.Warn(
                    "StatusIndicator.AccessibleName is required for accessibility. " +
                    "Set a localized label on every usage site.");
            }

            // Help text falls back to the name only while it is empty. Once it is filled, later
            // name changes no longer reach it.
            if (string.IsNullOrEmpty(owner.AccessibleHelpText))
            {
                // SetCurrentValue keeps any binding or style on the help text in place instead of
                // replacing it with a local value.
                owner.SetCurrentValue(AccessibleHelpTextProperty, args.NewValue);
            }
        }
    }
}

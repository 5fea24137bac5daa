using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Helpers;
using TelnoRen.Model.Interfaces.Station;

namespace MelraLin.WpfFramework.Controls
{
    /// <summary>
    /// Content strip for an inline status notification. Severity drives the marker glyph and the
    /// two-layer color stroke on the outer border. Header is the topic noun phrase; Message is
    /// the supporting subject + fix prose. ActionsContent is a slot for 0–N buttons that the
    /// host composes into a horizontal StackPanel.
    /// </summary>
    public sealed partial class SeverityBanner : UserControl
    {
        /// <summary>
        /// A banner whose Severity is never set renders as Info.
        /// </summary>
        public static readonly DependencyProperty SeverityProperty =
            For<SeverityBanner>.Register(c => c.Severity, StatusSeverity.Info);

        public static readonly DependencyProperty HeaderProperty =
            For<SeverityBanner>.Register(c => c.Header, null);

        public static readonly DependencyProperty MessageProperty =
            For<SeverityBanner>.Register(c => c.Message, null);

        /// <summary>
        /// Null leaves the actions slot empty. Any object is accepted, not only a StackPanel.
        /// </summary>
        public static readonly DependencyProperty ActionsContentProperty =
            For<SeverityBanner>.Register(c => c.ActionsContent, null);

        /// <summary>
        /// There is no change callback here, so unlike StatusIndicator a missing screen-reader
        /// label is not logged.
        /// </summary>
        public static readonly DependencyProperty AutomationNameProperty =
            For<SeverityBanner>.Register(c => c.AutomationName, null);

        /// <summary>
        /// Builds the visual tree from the XAML markup paired with this partial class.
        /// </summary>
        public SeverityBanner() => InitializeComponent();

        /// <summary>Severity drives the glyph and the two-layer color stroke.</summary>
        public StatusSeverity Severity { get => (StatusSeverity)GetValue(SeverityProperty); set => SetValue(SeverityProperty, value); }

        /// <summary>Topic noun phrase for the marker glyph's tooltip.</summary>
        public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        /// <summary>Supporting subject + fix prose — full sentence at standard font.</summary>
        public string Message { get => (string)GetValue(MessageProperty); set => SetValue(MessageProperty, value); }

        /// <summary>Slot for action buttons. Host composes a StackPanel with one button per bypassable item.</summary>
        public object ActionsContent { get => GetValue(ActionsContentProperty); set => SetValue(ActionsContentProperty, value); }

        /// <summary>Localized announcement for screen readers. Include the full message text here.</summary>
        public string AutomationName { get => (string)GetValue(AutomationNameProperty); set => SetValue(AutomationNameProperty, value); }
    }
}

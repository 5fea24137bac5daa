namespace TelnoRen.Present.GUI.UserControls.DataBoxes.LaunchMonitor
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LaunchMonitorLabel.xaml
    /// </summary>
    public partial class LaunchMonitorLabel : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchMonitorLabel"/> class.
        /// </summary>
        public LaunchMonitorLabel()
        {
            // The callbacks write to TitleLabel and ValueLabel, so these must exist before any
            // property value is applied; values from markup or bindings arrive after the
            // constructor.
            this.InitializeComponent();
        }

        /// <summary>
        /// Value dependency property
        /// </summary>
        public static readonly DependencyProperty ValueContentProperty = DependencyProperty.Register("ValueContent", typeof(string), typeof(LaunchMonitorLabel), new PropertyMetadata(string.Empty, UpdateValue));

        /// <summary>
        /// Title dependency property
        /// </summary>
        public static readonly DependencyProperty TitleContentProperty = DependencyProperty.Register("TitleContent", typeof(string), typeof(LaunchMonitorLabel), new PropertyMetadata(string.Empty, UpdateTitle));

        /// <summary>
        /// Gets or sets ValueContent.
        /// </summary>
        public string ValueContent
        {
            // XAML and bindings call SetValue directly without this wrapper, so label updates
            // belong in the change callbacks, not here.
            get { return (string)this.GetValue(ValueContentProperty); }
            set { this.SetValue(ValueContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets TitleContent.
        /// </summary>
        public string TitleContent
        {
            get { return (string)this.GetValue(TitleContentProperty); }
            set { this.SetValue(TitleContentProperty, value); }
        }

        /// <summary>
        /// Update the title.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The e.</param>
        private static void UpdateTitle(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when the value changes; the string.Empty default alone never reaches the
            // label.
            var ctrl = d as LaunchMonitorLabel;
            ctrl.TitleLabel.Content = e.NewValue as string;
        }

        /// <summary>
        /// Update the value.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The e.</param>
        private static void UpdateValue(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LaunchMonitorLabel ctrl = d as LaunchMonitorLabel;
            // A null value clears the label.
            ctrl.ValueLabel.Content = e.NewValue as string;
        }
    }
}

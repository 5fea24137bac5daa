using System.Windows;
using System.Windows.Controls.Primitives;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Controls
{
    /// <summary>
    /// Similar to a toggle button
    /// But when cliked, it raise an even without updating the currrent state
    /// It is up to the host program to update the State based on its business logic
    /// </summary>
    public sealed class LockableToggleButton : ToggleButton
    {
        // Using a DependencyProperty as the backing store for LockToggle.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LockToggleProperty =
                For<LockableToggleButton>.Register(v => v.LockToggle, false);

        /// <summary>
        /// ToggleButton's click calls OnToggle and then raises Click. While locked, IsChecked stays
        /// unchanged, but Click and the Command still fire.
        /// </summary>
        protected override void OnToggle()
        {
            if (!LockToggle)
                base.OnToggle();
        }

        /// <summary>Gets or sets the lock toggle.</summary>
        /// <value>The lock toggle.</value>
        public bool LockToggle
        {
            // Falls back to false if the stored value is not a bool.
            get => GetValue(LockToggleProperty) as bool? ?? false;
            set => SetValue(LockToggleProperty, value);
        }
    }
}

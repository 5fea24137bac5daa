/*
 * Displays four club angles. Each is a double dependency property with a default of 0. Every
 * change rounds the value to whole degrees, rotates a matching rectangle from the XAML by that
 * amount, and writes the value with a degree sign into a matching text element. The text is
 * formatted with a fixed en-US culture, so it does not depend on the current user culture.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.LaunchMonitor
{
    public partial class ClubPathUserControl : UserControl
    {
        /// <summary>
        /// Created once per instance; the static change callbacks reach it through the control
        /// instance they receive.
        /// </summary>
        private readonly CultureInfo _americanCulture;

        public ClubPathUserControl()
        {
            this.InitializeComponent();
            _americanCulture = new CultureInfo("en-US");
        }

        /// <summary>
        /// WPF calls these callbacks only when the effective value changes, never for the default
        /// 0, so the initial rotation and text come from the XAML.
        /// </summary>
        public static readonly DependencyProperty FaceAngleProperty = DependencyProperty.Register("FaceAngle", typeof (double), typeof (ClubPathUserControl), new PropertyMetadata(0.0, OnFaceAngleChanged));

        public static readonly DependencyProperty DynamicLoftProperty = DependencyProperty.Register("DynamicLoft", typeof (double), typeof (ClubPathUserControl), new PropertyMetadata(0.0, OnDynamicLoftChanged));

        public static readonly DependencyProperty SwingPlaneHorizontalProperty =
            DependencyProperty.Register("SwingPlaneHorizontal", typeof (double), typeof (ClubPathUserControl), new PropertyMetadata(0.0, OnHorizontalSwingPlaneChanged));

        public static readonly DependencyProperty SwingPlaneVerticalProperty =
            DependencyProperty.Register("SwingPlaneVertical", typeof (double), typeof (ClubPathUserControl), new PropertyMetadata(0.0, OnVerticalSwingPlaneChanged));

        public double FaceAngle
        {
            get { return (double) GetValue(FaceAngleProperty); }
            set { SetValue(FaceAngleProperty, value); }
        }

        public double SwingPlaneHorizontal
        {
            get { return (double) GetValue(SwingPlaneHorizontalProperty); }
            set { SetValue(SwingPlaneHorizontalProperty, value); }
        }

        public double SwingPlaneVertical
        {
            get { return (double) GetValue(SwingPlaneVerticalProperty); }
            set { SetValue(SwingPlaneVerticalProperty, value); }
        }

        public double DynamicLoft
        {
            get { return (double) GetValue(DynamicLoftProperty); }
            set { SetValue(DynamicLoftProperty, value); }
        }

        private static void OnFaceAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static; casting d recovers the control instance and silently ignores
            // any other object.
            var customCtrl = d as ClubPathUserControl;
            if (customCtrl == null) return;

            // Math.Round without a mode uses banker's rounding: 2.5 becomes 2, 3.5 becomes 4.
            var angle = Math.Round((double) e.NewValue, 0);

            // A positive angle turns the rectangle clockwise; a new transform replaces the
            // previous one on each change.
            customCtrl.FaceAngleRectangle.RenderTransform = new RotateTransform(angle);
            customCtrl.ClubPathFaceAngleValue.Text = Convert.ToString(angle, customCtrl._americanCulture) + "°";
        }

        private static void OnDynamicLoftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customCtrl = d as ClubPathUserControl;
            if (customCtrl == null) return;

            // Loft is negated for the rotation, while the text shows the absolute value. For
            // example, 12.4 rounds to 12 and becomes -12, so the rectangle turns 12° anticlockwise
            // and the label reads "12°". An input of -5 gives a clockwise rotation but the same
            // unsigned label, "5°".
            var angle = Math.Round((double) e.NewValue, 0)*-1;

            customCtrl.DynamicLoftRectangle.RenderTransform = new RotateTransform(angle);
            customCtrl.ClubPathDynamicLoftValue.Text = Convert.ToString(Math.Abs(angle), customCtrl._americanCulture) + "°";
        }

        private static void OnHorizontalSwingPlaneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customCtrl = d as ClubPathUserControl;
            if (customCtrl == null) return;

            // Uses the same pattern as the face angle. For example, -3.6 rounds to -4, rotates the
            // rectangle 4° anticlockwise and shows "-4°".
            var angle = Math.Round((double) e.NewValue, 0);

            customCtrl.SwingPlaneHorizontalRectangle.RenderTransform = new RotateTransform(angle);
            customCtrl.ClubPathSwingPlaneHValue.Text = Convert.ToString(angle, customCtrl._americanCulture) + "°";
        }

        private static void OnVerticalSwingPlaneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customCtrl = d as ClubPathUserControl;
            if (customCtrl == null) return;

            // Vertical plane uses the same rounding and rotation, with no sign flip, unlike the
            // loft.
            var angle = Math.Round((double) e.NewValue, 0);

            customCtrl.SwingPlaneVerticalRectangle.RenderTransform = new RotateTransform(angle);
            customCtrl.ClubPathSwingPlaneVValue.Text = Convert.ToString(angle, customCtrl._americanCulture) + "°";
        }
    }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.GUI.StudentWindow
{
    // ReSharper disable once UnusedMember.Global
    public partial class IdentifierWindow
    {
        /// <summary>
        /// Write-only; shows the given number in large type.
        /// </summary>
        public int Id
        {
            set
            {
                IdLabel.Content = value.ToString();
            }
        }


        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed. Suppression is OK here.")]
// ReSharper disable once UnusedMember.Global
        public IdentifierWindow()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // FadeOut holds the window fully visible for 2 seconds, then fades it out over 1
            // second; the window closes itself afterwards.
            var fadeOut = FindResource("FadeOut") as Storyboard;
            if(fadeOut != null)
            {
                // Attached before Begin: the clock that Begin creates takes only the handlers
                // present at that moment.
                fadeOut.Completed += FadeOutCompleted;
                fadeOut.Begin(this);
            }
        }

        private void FadeOutCompleted(object sender, EventArgs e)
        {
            Close();
        }

    }
}

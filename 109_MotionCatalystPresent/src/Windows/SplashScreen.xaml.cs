/*
 * Splash window built on CustomWindow; the constructor loads its XAML content before calling
 * SetDebugStamp, so any named elements from the markup already exist when that method runs.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using System.Windows;
using System.Windows.Threading;

namespace MotionCatalyst.Present.Windows
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    #region public sealed partial class SplashScreen : CustomWindow
    public sealed partial class SplashScreen : CustomWindow
    {
        #region public SplashScreen()
        public SplashScreen()
        {
            InitializeComponent();

            SetDebugStamp();
        }
        #endregion //public SplashScreen()

        private void SetDebugStamp()
        {
        }
    }
    #endregion // public sealed partial class SplashScreen : CustomWindow
}

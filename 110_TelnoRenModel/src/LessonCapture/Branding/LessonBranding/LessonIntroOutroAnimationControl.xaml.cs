/*
 * Code-behind for a WPF user control whose content is defined in XAML; the constructor does
 * nothing beyond loading that markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace TelnoRen.Model.LessonCapture.Branding.LessonBranding
{
    /// <summary>
    /// Interaction logic for LessonIntroOutroAnimationControl.xaml
    /// </summary>
    public sealed partial class LessonIntroOutroAnimationControl  : UserControl
    {
        public LessonIntroOutroAnimationControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a user control whose content InitializeComponent loads from XAML.
 */
using System.Windows.Controls;

namespace MelraLin.Video.Branding;

public sealed partial class LessonIntroOutroAnimationControl
    : UserControl
{
    public LessonIntroOutroAnimationControl()
    {
        InitializeComponent();
    }
}

/*
 * Code-behind limited to loading the filters tab content from its XAML markup.
 */
namespace MotionCatalyst.Present.UserControls
{
    public sealed partial class FiltersTabContentControl
    {
        public FiltersTabContentControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind that only runs InitializeComponent to build the markup-defined lighting
 * configuration layout.
 */
namespace MotionCatalyst.Present.UserControls
{
    public sealed partial class ConfigureLightingControlUserControl
    {
        public ConfigureLightingControlUserControl()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;

namespace MotionCatalyst.Present.Properties
{
    /// <summary>
    /// Interaction logic for DesignTimeResources.xaml
    /// </summary>
    public partial class DesignTimeResources : ResourceDictionary
    {
        /// <summary>
        /// Loads the resources defined in the matching XAML into this dictionary.
        /// </summary>
        public DesignTimeResources()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;

namespace TelnoRen.Present.GUI.Resources
{
    /// <summary>
    /// Interaction logic for TelnoRenResourceDictionary.xaml
    /// </summary>
    public partial class TelnoRenResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Code-behind class for the XAML dictionary; constructor adds no behavior.
        /// </summary>
        public TelnoRenResourceDictionary()
        {}
    }
}

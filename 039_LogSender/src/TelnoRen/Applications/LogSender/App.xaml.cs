/*
 * WPF application class whose constructor only loads its XAML-declared content through the
 * generated InitializeComponent.
 */
namespace TelnoRen.Applications.LogSender
{
    using System.Windows;

    /// <summary>
    /// Application entry point
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            this.InitializeComponent();
        }
    }
}

using System.Windows;


namespace TelnoRen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private readonly TelnoRenApplication _telnoRen;

        public App()
        {
            // This will allow our program to keep running in the background
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // UI Initialization
            InitializeComponent();

            _telnoRen = new TelnoRenApplication(this);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Startup runs after InitializeComponent, so the application object is fully set up
            // before the program starts.
            _telnoRen.Start();
        }
    }
}

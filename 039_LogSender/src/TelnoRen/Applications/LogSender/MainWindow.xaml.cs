namespace TelnoRen.Applications.LogSender
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Builds the XAML tree, which also creates the LogSenderVM data context.
            this.InitializeComponent();
        }
    }
}

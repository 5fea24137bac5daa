/*
 * Loads the main window's layout defined in XAML; there is no other behavior here.
 */
namespace LogSender;

public sealed partial class MainWindow
{
    public MainWindow()
    {
        InitializeComponent();
    }
}

using System.Windows;

namespace TelnoRen.Present.GUI
{
    public partial class App : Application
    {
    }
}

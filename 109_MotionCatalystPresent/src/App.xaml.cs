/*
 * WPF application object; its constructor adds nothing to the base Application setup.
 */
using System.Windows;

namespace MotionCatalyst.Present
{
    public partial class App : Application
    {
        public App()
        {
        }
    }
}

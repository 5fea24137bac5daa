/*
 * Keeps startup arguments in the WPF Application property bag, using an Application given to
 * SetApplication if one was set and otherwise the current one.
 */
using System.Windows;

namespace TelnoRen.Model
{
    public static class ApplicationProperties
    {
        static Application _app;
        static Application App => _app ?? Application.Current;

        public static string[] StartupArgs
        {
            // Yields an empty array when no value is stored or the stored value is not a string
            // array.
            get => App.Properties["args"] as string[] ?? System.Array.Empty<string>();
            set => App.Properties["args"] = value;
        }

        /// <summary>
        /// Set the Application instance for non-Application-context usage (tests, etc).
        /// </summary>
        public static void SetApplication(Application app)
        {
            _app = app;
        }

    }
}

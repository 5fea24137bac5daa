using MelraLin.Win32.Interop.Win32;
using Xunit;

namespace MotionCatalyst.Tests.Win32
{
    /// <summary>
    /// The program's first call adds its folder to the DLL search path; the "Safe" wrapper never throws.
    /// </summary>
    public class Kernel32Tests
    {
        [Fact]
        public void AddDllDirectoriesSafe_never_throws_off_Windows_or_for_missing_folders()
        {
            using var added = Kernel32.AddDllDirectoriesSafe(AppContext.BaseDirectory, "/no/such/folder", null);
            using var addedDirs = Kernel32.AddDllDirectoriesSafe(new[] { new DirectoryInfo(AppContext.BaseDirectory) });

            added.Dispose(); // a second Dispose does nothing
        }
    }
}

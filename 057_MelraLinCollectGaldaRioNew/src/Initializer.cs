using MelraLin.Collect.Core;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.GolfIntf;
using MelraLin.Win32;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.GaldaRioNew;

/// <summary>
/// Sets up the GaldaRio SDK: loads its native dependencies, creates the manager on a dispatcher
/// and applies the license.
/// </summary>
public sealed class Initializer : HardwareSystemInitializerBase
{
    private const string CompanyName = "ExampleCompany";
    private const string LicenseKey = "YOUR_LICENSE_KEY";
    
    private readonly DefaultDispatcher _dispatcher = new ();
    
    public GolfIntfManager GolfIntfManager { get; private set; }

    protected override bool InitializeInternal()
    {
        // The native DLLs must be loaded before any SDK call, or the first call into the library
        // fails to resolve them.
        LoadDependencies();
        GolfIntfManager = new GolfIntfManager(_dispatcher);
        var success = GolfIntfLib.GaldaRio.GolfIntf.GolfIntfManager.LoadGolfLibrary();
        // The license is set even when the library failed to load, so this call runs regardless of
        // the load result.
        GolfIntfManager.SetLicenseCompanyNameKey(CompanyName, LicenseKey);
        if (!success)
        {
            Log.Collect.Warn("Failed to load the GaldaRio Golf SDK");
        }
        return success;
    }

    static void LoadDependencies()
    {
        // GolfIntfLib and its Qt and quazip dependencies all come from the GaldaRioNew folder
        // under the dependencies path.
        NativeLibLoader.LoadFromStandardPath(@"GaldaRioNew\GolfIntfLib.dll", "dependencies");
        NativeLibLoader.LoadFromStandardPath(@"GaldaRioNew\Qt5Core.dll", "dependencies");
        NativeLibLoader.LoadFromStandardPath(@"GaldaRioNew\Qt5Gui.dll", "dependencies");
        NativeLibLoader.LoadFromStandardPath(@"GaldaRioNew\Qt5Network.dll", "dependencies");
        NativeLibLoader.LoadFromStandardPath(@"GaldaRioNew\Qt5SerialPort.dll", "dependencies");
        NativeLibLoader.LoadFromStandardPath(@"GaldaRioNew\Qt5Xml.dll", "dependencies");
        NativeLibLoader.LoadFromStandardPath(@"GaldaRioNew\quazip.dll", "dependencies");
    }
}

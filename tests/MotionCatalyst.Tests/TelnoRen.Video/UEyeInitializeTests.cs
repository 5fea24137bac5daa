using System.IO;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using TelnoRen.Video.IDS;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideo
{
    /// <summary>
    /// Starting the uEye support: a driver that cannot be loaded is reported as "not initialised", never thrown.
    /// </summary>
    public class UEyeInitializeTests
    {
        [Fact]
        public void A_missing_uEye_driver_is_reported_as_not_initialised_rather_than_thrown()
        {
            var dir = new DirectoryInfo(Path.GetTempPath());
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
            UEyeInitialize.GeneralSettings = new GeneralSettings { UseIDSUeyeCameras = true };

            Assert.False(UEyeInitialize.Initialize());
            Assert.False(UEyeInitialize.Initialize());
        }
    }
}

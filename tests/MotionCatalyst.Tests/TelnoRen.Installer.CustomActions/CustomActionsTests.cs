using Microsoft.Deployment.WindowsInstaller;
using Xunit;
using Actions = TelnoRen.Installer.CustomActions.CustomActions;

namespace MotionCatalyst.Tests.InstallerCustomActions
{
    public class CustomActionsTests
    {
        // Off Windows the machine registry cannot be written, so setting the DataPath fails; the
        // action must report that to the installer as a failure (stopping the install) and log why.
        [Fact]
        public void Data_path_that_cannot_be_written_fails_the_install_and_is_logged()
        {
            var session = new Session();

            var result = Actions.AddVerifyDataPath(session);

            Assert.Equal(ActionResult.Failure, result);
            Assert.Equal("AddVerifyDataPath()", session.LogLines[0]);
            Assert.StartsWith("AddVerifyDataPath(): Failed to add set/verify the DataPath:", session.LogLines[^1]);
        }

        [Fact]
        public void Evaluation_licence_action_installs_nothing_and_lets_the_install_go_on()
        {
            var session = new Session();

            Assert.Equal(ActionResult.Success, Actions.InstallEvaluationLicenseAction(session));
            Assert.Equal(new[]
            {
                "InstallEvaluationLicenseAction()",
                "InstallEvaluationLicenseAction(): Skipping. Evaluation file no longer used.",
            }, session.LogLines);
        }
    }
}

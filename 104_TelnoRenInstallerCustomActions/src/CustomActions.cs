/*
 * Windows Installer custom actions, each called separately with the installer Session and sharing
 * no state. One makes sure the registry data directory value names an existing folder, otherwise
 * it writes a default under the machine-wide application data folder. One registers the
 * application executable with the firewall. One only logs and succeeds.
 */
using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using MotionCatalyst.Installation.Windows;
using TelnoRen.Installation.Info;
using TelnoRen.Installation.DuplicatedDependencies;

namespace TelnoRen.Installer.CustomActions
{
    public class CustomActions
    {
        [CustomAction]
        public static ActionResult AddVerifyDataPath ( Session session )
        {
            session.Log( nameof( AddVerifyDataPath ) + "()" );
            try
            {
                var appRegistryService = new AppRegistryService();
                string dataPath;
                // A failure while reading the stored value counts the same as a missing value, so
                // a default is written instead of the action failing.
                try
                {
                    dataPath = appRegistryService.DataDir.GetValue();
                }
                catch
                {
                    dataPath = null;
                }
                string applicationDataDirectory = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );
                string productName = "TelnoRen";
                // Default data folder, for example common application data plus "TelnoRen".
                string dataDir = Path.Combine( applicationDataDirectory, productName );

                // A missing value is replaced with the default without checking whether that
                // folder exists, and the folder is not created here.
                if ( dataPath == null )
                {
                    appRegistryService.DataDir.SetValue( dataDir, false );
                    session.Log( nameof( AddVerifyDataPath ) + "(): DataPath set to default" );
                    return ActionResult.Success;
                }
                // A stored path that no longer exists is reset. An existing folder is kept even
                // when it differs from the default.
                if ( !Directory.Exists( dataPath ) )
                {
                    session.Log( nameof( AddVerifyDataPath ) + "(): Invalid DataPath value found ({0}), resetting to default", dataPath );
                    appRegistryService.DataDir.SetValue( dataDir, false );
                }
                else
                {
                    session.Log( nameof( AddVerifyDataPath ) + "(): Found valid/existing directory as DataPath value ({0}), leaving as is", dataPath );
                }
                return ActionResult.Success;
            }
            catch ( Exception ex )
            {
                // Any exception, including one from SetValue, makes this action return Failure to
                // the installer.
                session.Log( nameof( AddVerifyDataPath ) + "(): Failed to add set/verify the DataPath:\n" + ex );
                return ActionResult.Failure;
            }
        }

        [CustomAction]
        public static ActionResult AddFirewallExceptionAction ( Session session )
        {
            session.Log( nameof( AddFirewallExceptionAction ) + "()" );
            // An exception thrown by FromRegistry is outside the try below, so it leaves this
            // action uncaught. The paths object is disposed when the block ends.
            using ( var paths = ApplicationPaths.FromRegistry() )
            {
                try
                {
                    string filePath = Path.Combine( paths.BinDir.FullName, "MotionCatalyst.exe" );
                    FirewallHelper.Instance.GrantAuthorization( filePath, ProductInformation.ProductName );
                    session.Log( nameof( AddFirewallExceptionAction ) + "(): Successfully set exe as authorized application: " + filePath );
                }
                catch ( Exception ex )
                {
                    session.Log( nameof( AddFirewallExceptionAction ) + "(): Failed to add firewall exception: " + ex);
                }
                // Success is returned even when the firewall grant failed, so a firewall problem
                // is only logged and does not fail the action.
                return ActionResult.Success;
            }
        }
        
        [CustomAction]
        public static ActionResult InstallEvaluationLicenseAction ( Session session )
        {
            session.Log( nameof( InstallEvaluationLicenseAction ) + "()" );

            // The evaluation license file is no longer used for license installation.
            session.Log( nameof( InstallEvaluationLicenseAction ) + "(): Skipping. Evaluation file no longer used." );
            // This always returns Success without doing any work.
            return ActionResult.Success;
        }
    }
}

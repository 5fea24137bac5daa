/*
 * Holds four string tag constants; because they are const, their values are compiled into every
 * assembly that uses them.
 */
namespace TelnoRen.Services.Logging
{
    public abstract class ErrorReportingTags
    {
        public const string TagCrash = "crash";
        public const string TagDev = "dev";
        public const string TagExceptionSource = "exceptionsource";
        public const string TagExitingApp = "Exiting";
    }
}

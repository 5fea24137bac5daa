using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.Video
{
    /// <summary>
    /// Service for executing encoder tests
    /// </summary>
    public interface IEncoderTestExecutor
    {
        /// <summary>
        /// Run an encoder test
        /// </summary>
        /// <param name="profile">Encoder profile</param>
        /// <returns>True if test passed</returns>
        bool RunTest(IVideoEncoderProfile profile);
    }
}

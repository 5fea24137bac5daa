/*
 * A result whose version, return code, message and URL are all carried as plain strings. It can be
 * built empty or with all four values at once.
 */
namespace TelnoRen.Licensing.Core.Api.v2.Dto
{
    public class CalibrationResultDto
    {
        public CalibrationResultDto(string version, string returnCode, string message, string url)
        {
            Version = version;
            ReturnCode = returnCode;
            Message = message;
            Url = url;
        }

        public CalibrationResultDto()
        {

        }

        public string Version { get; set; }
        public string ReturnCode { get; set; }
        public string Message { get; set; }
        public string Url { get; set; }
    }
}

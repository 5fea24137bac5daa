/*
 * Holds the result of a hardware calibration request for JSON serialization with Newtonsoft.Json:
 * a return code, a URL and a message, plus a public Version field that is always 1.
 */
using Newtonsoft.Json;

namespace TelnoRen.ViewModel.Dialogs
{
    public class HardwareCalibrationResponseVersion1
    {
        public readonly int Version = 1;

        [JsonProperty(PropertyName = "ReturnCode")]
        public HardwareCalibrationRequestReturnCode ReturnCode { get; set; }

        [JsonProperty(PropertyName = "Url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "Message")]
        public string Message { get; set; }

        /// <summary>
        /// The parameterless constructor lets a deserializer create the object before it fills the
        /// properties.
        /// </summary>
        public HardwareCalibrationResponseVersion1()
        {
        }

        /// <summary>
        /// The arguments come as message then url, the reverse of the order in which the properties
        /// are assigned.
        /// </summary>
        public HardwareCalibrationResponseVersion1(HardwareCalibrationRequestReturnCode returnCode, string message, string url)
        {
            ReturnCode = returnCode;
            Url = url;
            Message = message;
        }
    }
}

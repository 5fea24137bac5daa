/*
 * The root of an XML licence response. It holds an id, the server time, a format number, the
 * licence block and the version block, and derives day counts from the licence dates.
 */
using System;
using System.Xml.Serialization;

namespace TelnoRen.Licensing.Core.Api.v2.Dto
{
    public class Response
    {
        public Response()
        {

        }

        public Response(ResponseLicense license, ResponseVersions versions, int version, DateTime utcTime, string id)
        {
            License = license;
            Versions = versions;
            Version = version;
            UTCTime = utcTime;
            ID = id;
        }

        [XmlAttribute]
        public string ID { get; set; }

        [XmlAttribute]
        public DateTime UTCTime { get; set; }

        [XmlAttribute]
        public int Version { get; set; }

        [XmlElement]
        public ResponseLicense License { get; set; }

        [XmlElement]
        public ResponseVersions Versions { get; set; }

        [XmlIgnore]
        public int LicenseDaysToExpiration
        {
            // A missing or unparseable expiry falls back to UTCTime plus 999 days, so the result
            // is 999. Math.Round rounds half to even, so 10.5 days yields 10. Throws if License is
            // null.
            get { return (int)Math.Round(License.LicenseExpireWrapper.GetValueOrDefault(UTCTime + TimeSpan.FromDays(999)).Subtract(UTCTime).TotalDays); }
        }

        [XmlIgnore]
        public int UpdatesDaysToExpiration
        {
            // Same rule as LicenseDaysToExpiration, applied to the updates expiry.
            get { return (int)Math.Round(License.UpdatesExpireWrapper.GetValueOrDefault(UTCTime + TimeSpan.FromDays(999)).Subtract(UTCTime).TotalDays); }
        }
    }
}

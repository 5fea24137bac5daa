using System;

namespace TelnoRen.Services.Logging
{
    /// <summary>
    /// The count of reports sent on the day of LastUpdate; saved as LoggerLimit.xml.
    /// </summary>
    [Serializable]
    public struct Limits
    {
        public long Limit;
        public DateTime LastUpdate;
    }
}

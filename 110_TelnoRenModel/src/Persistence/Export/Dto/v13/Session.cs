/*
 * Names the session a take belongs to and stores its date as a tick count.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Session")]
    public class Session
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// This is a plain long, so it is always written, and it reads back as 0 when missing.
        /// </summary>
        [XmlElement(ElementName = "DateTicks")]
        public long DateTicks { get; set; }
    }
}

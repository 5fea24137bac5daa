/*
 * XML DTO for the club used in a take: a ClubType value and a name.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName = "Club")]
    public class Club
    {
        [XmlElement(ElementName = "Type")]
        public ClubType Type { get; set; }

        [XmlElement(ElementName= "Name")]
        public string Name { get; set; }

        /// <summary>
        /// XmlSerializer writes member names and ignores EnumMember. An unset Type is written as
        /// Driver, the first member.
        /// </summary>
        public enum ClubType
        {
            [EnumMember] Driver,
            [EnumMember] Wood,
            [EnumMember] Hybrid,
            [EnumMember] Iron,
            [EnumMember] Wedge,
            [EnumMember] Putter,
            [EnumMember] Other,
            [EnumMember] None,
        }
    }
}

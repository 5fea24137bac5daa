/*
 * XML shape of the club used in a take: its category and a free-text name.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Club")]
    public class Club
    {
        [XmlElement(ElementName = "Type")]
        public ClubType Type { get; set; }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// XmlSerializer writes these by name, so renaming a member changes the file format.
        /// </summary>
        public enum ClubType
        {
            Driver = 0,
            Wood = 1,
            Hybrid = 2,
            Iron = 3,
            Wedge = 4,
            Putter = 5,
            Other = 6,
            None = 7
        }
    }
}

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Take;
using MelraLin.DomainModel.Video;

namespace MelraLin.Take.Export.Dto.v14
{
    /// <summary>
    /// Older format version of the take types. Element names match the newer version where they
    /// overlap, so both can read shared parts of a file.
    /// </summary>
    [XmlRoot(ElementName = "Club")]
    public class Club
    {
        [XmlElement(ElementName = "Type")]
        public ClubTypeEnum Type { get; set; }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
    }

    [XmlRoot(ElementName = "ForcePlate")]
    public class ForcePlate
    {
        [XmlElement(ElementName = "DataFileName")]
        public string DataFileName { get; set; }

        [XmlElement(ElementName = "LayoutDeviceId")]
        public string LayoutDeviceId { get; set; }

        [XmlElement(ElementName = "ForcePlateId")]
        public string ForcePlateId { get; set; }
    }

    [XmlRoot(ElementName = "ForcePlates")]
    public class ForcePlates
    {
        [XmlElement(ElementName = "ForcePlate")]
        public List<ForcePlate> ForcePlate { get; set; }
    }


    [XmlRoot(ElementName = "PressurePad")]
    public class PressurePad
    {
        [XmlElement(ElementName = "DataFileName")]
        public string DataFileName { get; set; }

        [XmlElement(ElementName = "LayoutDeviceId")]
        public string LayoutDeviceId { get; set; }

        [XmlElement(ElementName = "PressurePadId")]
        public string PressurePadId { get; set; }
    }

    [XmlRoot(ElementName = "PressurePads")]
    public class PressurePads
    {
        [XmlElement(ElementName = "PressurePad")]
        public List<PressurePad> PressurePad { get; set; }
    }

    [XmlRoot(ElementName = "LandingFlatImpact")]
    public class LandingFlatImpact
    {
        [XmlElement(ElementName = "Carry")]
        public double? Carry { get; set; }

        [XmlElement(ElementName = "HorizontalAngle")]
        public double? HorizontalAngle { get; set; }

        [XmlElement(ElementName = "Side")]
        public double? Side { get; set; }

        [XmlElement(ElementName = "Speed")]
        public double? Speed { get; set; }

        [XmlElement(ElementName = "Time")]
        public double? Time { get; set; }

        [XmlElement(ElementName = "Valid")]
        public bool Valid { get; set; }

        [XmlElement(ElementName = "VerticalAngle")]
        public double? VerticalAngle { get; set; }
    }

    [XmlRoot(ElementName = "LandingLastMeasured")]
    public class LandingLastMeasured
    {
        [XmlElement(ElementName = "Carry")]
        public double? Carry { get; set; }

        [XmlElement(ElementName = "HorizontalAngle")]
        public double? HorizontalAngle { get; set; }

        [XmlElement(ElementName = "Side")]
        public double? Side { get; set; }

        [XmlElement(ElementName = "Speed")]
        public double? Speed { get; set; }

        [XmlElement(ElementName = "Time")]
        public double? Time { get; set; }

        [XmlElement(ElementName = "Valid")]
        public bool Valid { get; set; }

        [XmlElement(ElementName = "VerticalAngle")]
        public double? VerticalAngle { get; set; }
    }

    [XmlRoot(ElementName = "LandingTotal")]
    public class LandingTotal
    {
        [XmlElement(ElementName = "Carry")]
        public double? Carry { get; set; }

        [XmlElement(ElementName = "HorizontalAngle")]
        public double? HorizontalAngle { get; set; }

        [XmlElement(ElementName = "Side")]
        public double? Side { get; set; }

        [XmlElement(ElementName = "Speed")]
        public double? Speed { get; set; }

        [XmlElement(ElementName = "Time")]
        public double? Time { get; set; }

        [XmlElement(ElementName = "Valid")]
        public bool Valid { get; set; }

        [XmlElement(ElementName = "VerticalAngle")]
        public double? VerticalAngle { get; set; }
    }


    /// <summary>
    /// Bookmarks are kept with content in this version only; the newer Bookmarks type has no
    /// children.
    /// </summary>
    [XmlRoot(ElementName = "Bookmark")]
    public class Bookmark
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Position within the take as TimeSpan ticks.
        /// </summary>
        [XmlElement(ElementName = "TimeTicks")]
        public long TimeTicks { get; set; }

        [XmlElement(ElementName = "IsDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Non-nullable, so a missing element reads back as Guid.Empty.
        /// </summary>
        [XmlElement(ElementName = "TypeID")]
        public Guid TypeID { get; set; }
    }

    [XmlRoot(ElementName = "Bookmarks")]
    public class Bookmarks
    {
        [XmlElement(ElementName = "Bookmark")]
        public List<Bookmark> Bookmark { get; set; }
    }


    [XmlRoot(ElementName = "Clip")]
    public class Clip
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Angle")]
        public string Angle { get; set; }

        [XmlElement(ElementName = "Flip")]
        public bool Flip { get; set; }

        [XmlElement(ElementName = "Mirror")]
        public bool Mirror { get; set; }

        /// <summary>
        /// Written with the invariant culture by XmlSerializer, so the decimal separator does not
        /// depend on the machine's locale.
        /// </summary>
        [XmlElement(ElementName = "Rotation")]
        public Double Rotation { get; set; }

        [XmlElement(ElementName = "OriginalSourceType")]
        public VideoSourceTypeEnum OriginalSourceType { get; set; }

        [XmlElement(ElementName = "ThumbnailFilename")]
        public string ThumbnailFilename { get; set; }

        [XmlElement(ElementName = "VideoFilename")]
        public string VideoFilename { get; set; }
    }

    [XmlRoot(ElementName = "VideoClips")]
    public class VideoClips
    {
        [XmlElement(ElementName = "Clip")]
        public List<Clip> Clip { get; set; }
    }

#if TAKE_V14_OLD_LAUNCHMONITORDATA // older copy; LaunchMonitordata.cs is built (see README "Left out of the build")
    /// <summary>
    /// This version carries only the landing figures; launch data, monitor type and trajectory file
    /// paths exist only in the newer version.
    /// </summary>
    [XmlRoot(ElementName = "LaunchMonitordata")]
    public class LaunchMonitordata
    {
        [XmlElement(ElementName = "LandingFlatImpact")]
        public LandingFlatImpact LandingFlatImpact { get; set; }

        [XmlElement(ElementName = "LandingLastMeasured")]
        public LandingLastMeasured LandingLastMeasured { get; set; }

        [XmlElement(ElementName = "LandingTotal")]
        public LandingTotal LandingTotal { get; set; }
    }
#endif

    [XmlRoot(ElementName = "Data")]
    public class Data
    {
        /// <summary>
        /// Here the property and element names agree; the newer version renames only the property.
        /// </summary>
        [XmlElement(ElementName = "MotionPlateVersion")]
        public int MotionPlateVersion { get; set; }

        [XmlElement(ElementName = "ForcePlates")]
        public ForcePlates ForcePlates { get; set; }

        [XmlElement(ElementName = "Bookmarks")]
        public Bookmarks Bookmarks { get; set; }

        [XmlElement(ElementName = "PressurePads")]
        public PressurePads PressurePads { get; set; }

        [XmlElement(ElementName = "LaunchMonitordata")]
        public LaunchMonitordata LaunchMonitordata { get; set; }

        [XmlElement(ElementName = "VideoClips")]
        public VideoClips VideoClips { get; set; }
    }
}

/*
 * Result of a shaft fitting: a provider enum, a shaft name, and optional mass, lateral speed,
 * timing and force readings. The optional readings are nullable doubles, so missing measurements
 * stay null.
 */
using System;
using System.Xml.Serialization;
using MelraLin.DomainModel.Core;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "ShaftFitting")]
public class ShaftFitting
{
    [XmlElement(ElementName = "Provider")]
    public ShaftFittingProviderEnum Provider { get; set; }

    [XmlElement(ElementName = "Shaft")]
    public string Shaft { get; set; } = null!;

    [XmlElement(ElementName = "StaticMass")]
    public double? StaticMass { get; set; }

    [XmlElement(ElementName = "LateralSpeed")]
    public double? LateralSpeed { get; set; }

    [XmlElement(ElementName = "PeakLateralSpeed")]
    public double? PeakLateralSpeed { get; set; }

    [XmlElement(ElementName = "PeakLateralTime")]
    public double? PeakLateralTime { get; set; }

    [XmlElement(ElementName = "VerticalForce")]
    public double? VerticalForce { get; set; }

    [XmlElement(ElementName = "PeakForce")]
    public double? PeakForce { get; set; }

    /// <summary>
    /// This is not nullable, so an absent element reads back as DateTime.MinValue, the default of
    /// DateTime.
    /// </summary>
    [XmlElement(ElementName = "LastUpdate")]
    public DateTime LastUpdate { get; set; }
}

/*
 * Holds a list of calibration history entries, each a calibration string with an optional creation
 * time. The entry type uses public fields rather than properties, and XmlSerializer handles both.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v16;


[XmlRoot(ElementName = "DataVisualsCalibrationHistories")]
public class DataVisualsCalibrationHistories
{

    [XmlElement(ElementName = "DataVisualsCalibrationHistory")]
    public List<DataVisualsCalibrationHistory> DataVisualsCalibrationHistory { get; set; } = null!;
}

[XmlRoot(ElementName = "DataVisualsCalibrationHistory")]
public class DataVisualsCalibrationHistory
{
    [XmlElement(ElementName = "Calibration")]
    public string Calibration = null!;

    /// <summary>
    /// Nullable, so an entry without a time keeps CreatedAt null.
    /// </summary>
    [XmlElement(ElementName = "CreatedAt")]
    public DateTime? CreatedAt;
}

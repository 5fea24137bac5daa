/*
 * Keeps a timestamped calibration text for a Take, storing the text as a UTF-8 BLOB in a private
 * mapped property and exposing it to callers as a string.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Castle.ActiveRecord;
using Castle.Components.DictionaryAdapter;
using MelraLin.MotionCatalyst.DomainModel.Entities;

namespace TelnoRen.Model.Interfaces.Entities;

[ActiveRecord("DataVisualsCalibrationHistory")]
public class DataVisualsCalibrationHistory : EntityBaseClass
{
    [PrimaryKey(PrimaryKeyType.Identity, "DataVisualsCalibrationHistoryID", Generator = PrimaryKeyType.Identity)]
    public override int id { get; set; }

    [Property("Calibration", SqlType = "BLOB")]
    private byte[] CalibrationBlob { get; set; }

    /// <summary>
    /// Converts on every access, and null maps to null in both directions; the string "ab" is
    /// stored as the two bytes 0x61 0x62.
    /// </summary>
    [NotMapped]
    public string Calibration
    {
        get
        {
            return CalibrationBlob == null
                ? null
                : System.Text.Encoding.UTF8.GetString(CalibrationBlob);
        }
        set
        {
            CalibrationBlob = value == null
                ? null
                : System.Text.Encoding.UTF8.GetBytes(value);
        }
    }

    [BelongsTo("TakeID", Type = typeof(Take))]
    public virtual Take Take { get; set; }

    /// <summary>
    /// Mapped with the Timestamp column type; nothing here sets it, so the caller must supply the
    /// value.
    /// </summary>
    [Property(ColumnType = "Timestamp")]
    public virtual DateTime CreatedAt { get; set; }
}

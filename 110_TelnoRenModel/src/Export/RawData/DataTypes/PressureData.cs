/*
 * Carries a single row of a pressure sample grid as text, along with the grid size, time, unit and
 * scale needed to read it.
 */
using TelnoRen.Utilities;
using UnitsNet.Units;

namespace TelnoRen.Model.Export.RawData.DataTypes;
public sealed class PressureData
{
    public PressureData(int rows, int columns, TimeSpan time, PressureUnit? unit, double scale, int[,] sample, int row)
    {
        Rows = rows;
        Columns = columns;
        Time = time;
        Unit = unit;
        Scale = scale;
        Row = row;
        // Only the values GetRow returns for this row are kept, joined with commas; the sample
        // array itself is not stored.
        RowValues = string.Join(',', sample.GetRow(row));
    }

    public TimeSpan Time { get; }

    public int Rows { get; set; }
    public int Columns { get; set; }
    public PressureUnit? Unit { get; }
    public double Scale { get; }
    public int Row { get; set; }
    public string RowValues { get; set; }
}

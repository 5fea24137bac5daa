/*
 * Immutable tab-separated export row for a bookmark, with every column held as text under the
 * header named by its Name attribute.
 */
using CsvHelper.Configuration.Attributes;

namespace TelnoRen.Model.Export.RawData.DataTypes;

public sealed record BookmarkTsvData
{
    public BookmarkTsvData(string name, TimeSpan time, bool isDefault, string typeId)
    {
        this.Name = name ?? String.Empty;
        // TimeSpan and bool keep their default ToString text, so 1.5 seconds becomes
        // 00:00:01.5000000 and a true flag becomes True; a null name becomes an empty cell.
        this.Time = time.ToString();
        this.IsDefault = isDefault.ToString();
        this.TypeId = typeId;
    }

    [Name("Name")]
    public string Name { get; init; }

    [Name("Time")]
    public string Time { get; init; }

    [Name("IsDefault")]
    public string IsDefault { get; init; }

    [Name("TypeId")]
    public string TypeId { get; init; }
}

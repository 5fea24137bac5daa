using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using MelraLin.Utils.Extensions;
using Take = MelraLin.Take.Export.Dto.v13.Take;

namespace TelnoRen.Model.Persistence.Export.Migration;

/// <summary>
/// Same steps as MigrateToV15 but using the v13 Take shape; it accepts only version 12 and writes
/// 13.
/// </summary>
public sealed class MigrateToV13 : IMigrateTakeToVersion
{
    public int VersionAfterMigration { get; } = 13;

    public bool CanMigrate(int currentTakeVersion) => currentTakeVersion == 12;

    public void Migrate(DirectoryInfo dirWithTakeFiles)
    {
        var dataXmlFilePath = dirWithTakeFiles.GetFilePath("data.xml");

        var dataXmlContent = File.ReadAllText(dataXmlFilePath, Encoding.UTF8);

        var serializer = new XmlSerializer(typeof(Take));

        Take take;

        // Read whole before the writer truncates data.xml (same path).
        using var sr = new StringReader(dataXmlContent);

        using (var xr = new XmlTextReader(sr))
        {
            // External resources are not resolved while reading.
            xr.XmlResolver = null;

            take = (Take)serializer.Deserialize(xr);
        }

        take.ExporterVersion = VersionAfterMigration;

        using var xtw = new XmlTextWriter(dataXmlFilePath, Encoding.UTF8);
        {
            xtw.Formatting = Formatting.Indented;

            serializer.Serialize(xtw, take);
        }
    }
}

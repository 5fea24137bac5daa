/*
 * Upgrades an exported take folder from version 15 to 16 by deserializing data.xml with the v16
 * Take type, setting ExporterVersion to 16 and rewriting the same file indented.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using MelraLin.Take.Export.Dto.v16;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Persistence.Export.Dto;
using Take = MelraLin.Take.Export.Dto.v16.Take;

namespace TelnoRen.Model.Persistence.Export.Migration;

public sealed class MigrateToV16 : IMigrateTakeToVersion
{
    public int VersionAfterMigration { get; } = 16;

    public bool CanMigrate(int currentTakeVersion) => currentTakeVersion == 15;

    public void Migrate(DirectoryInfo dirWithTakeFiles)
    {
        var dataXmlFilePath = dirWithTakeFiles.GetFilePath("data.xml");

        var dataXmlContent = File.ReadAllText(dataXmlFilePath, Encoding.UTF8);

        var serializer = new XmlSerializer(typeof(Take));

        Take take;

        using var sr = new StringReader(dataXmlContent);

        using (var xr = new XmlTextReader(sr))
        {
            xr.XmlResolver = null;

            take = (Take)serializer.Deserialize(xr);
        }

        take.ExporterVersion = VersionAfterMigration;

        // Creating the writer truncates data.xml, so its content must already be in memory. The
        // writer is flushed and disposed only when the method returns, not at the closing brace.
        using var xtw = new XmlTextWriter(dataXmlFilePath, Encoding.UTF8);
        {
            xtw.Formatting = Formatting.Indented;

            serializer.Serialize(xtw, take);
        }
    }
}

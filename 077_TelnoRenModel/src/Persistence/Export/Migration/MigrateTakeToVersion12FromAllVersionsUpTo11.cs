/*
 * Upgrades a saved take folder of format version 11 or lower to version 12. The importer built in
 * the constructor loads the take from the work folder. Migrate then stamps it with version 12 and
 * serializes it as indented UTF-8 XML into data.xml in that folder, replacing any file already
 * there.
 */
using MelraLin.Take.Export.Dto.v12;
using MelraLin.Utils.Extensions;
using System;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;

namespace TelnoRen.Model.Persistence.Export.Migration;

public sealed class MigrateTakeToVersion12FromAllVersionsUpTo11 : IMigrateTakeToVersion
{
    private readonly TakeImporterV11OrLess _takeImporter;

    public MigrateTakeToVersion12FromAllVersionsUpTo11(ITakeDataFilesService filesService)
    {
        ArgumentNullException.ThrowIfNull(filesService, nameof(filesService));
        _takeImporter = new TakeImporterV11OrLess(filesService);
    }

    public int VersionAfterMigration => 12;

    public bool CanMigrate(int currentTakeVersion)
    {
        return currentTakeVersion <= 11;
    }

    public void Migrate(DirectoryInfo workDir)
    {
        var takeFile = workDir.GetFilePath("data.xml");

        Take take = _takeImporter.Import(workDir);
        take.ExporterVersion = 12;

        // The serializer is built from the runtime type, so a subclass of Take is written with its
        // own members too.
        var serializer = new XmlSerializer(take.GetType());
        var xmlTextWriter = new XmlTextWriter(takeFile, Encoding.UTF8) { Formatting = Formatting.Indented };
        using (xmlTextWriter)
        {
            serializer.Serialize(xmlTextWriter, take);
        }
    }
}

/*
 * Upgrades an exported take folder from format version 14 to 15. It reads data.xml, deserializes
 * it with the v15 Take type, sets ExporterVersion to 15 and writes the XML back, indented, over
 * the same file. Elements that the v15 type does not declare are not carried into the rewritten
 * file.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using MelraLin.Take.Export.Dto.v15;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Persistence.Export.Dto;
using Take = MelraLin.Take.Export.Dto.v15.Take;

namespace TelnoRen.Model.Persistence.Export.Migration;

public sealed partial class MigrateToV15 : IMigrateTakeToVersion
{
    private static readonly Regex ClubNameRegex = RegexClubName();

    public int VersionAfterMigration { get; } = 15;

    public bool CanMigrate(int currentTakeVersion) => currentTakeVersion == 14;

    public void Migrate(DirectoryInfo dirWithTakeFiles)
    {
        var dataXmlFilePath = dirWithTakeFiles.GetFilePath("data.xml");

        // The whole file is read into memory first because the writer below recreates the same
        // path.
        var dataXmlContent = File.ReadAllText(dataXmlFilePath, Encoding.UTF8);

        var serializer = new XmlSerializer(typeof(Take));

        Take take;

        using var sr = new StringReader(dataXmlContent);

        using (var xr = new XmlTextReader(sr))
        {
            // Stops the reader from resolving external resources referenced by the document.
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

    private void FixIncorrectClubNameEncoding(string dataXmlFilePath)
    {
        FixIncorrectClubNameEncoding(File.ReadAllText(dataXmlFilePath, Encoding.UTF8), out var fixedDataXml);

        File.WriteAllText(dataXmlFilePath, fixedDataXml, Encoding.UTF8);
    }

    private static void FixIncorrectClubNameEncoding(string dataXml, out string fixedDataXml)
    {
        // The greedy Singleline pattern spans from the first <Club> to the last </Club>. Every
        // replacement character in that whole span, not only the captured name, becomes a degree
        // sign.
        fixedDataXml = ClubNameRegex.Replace(dataXml, match =>
            {
                if (match.Groups.Count != 2)
                {
                    throw new InvalidOperationException();
                }

                return match.Groups[0].Value.Replace('�', '°');
            }
        );
    }

    [GeneratedRegex(@"<Club>.*<Name>(?<clubName>.*)</Name>.*</Club>",
        RegexOptions.Compiled | RegexOptions.Singleline)]
    private static partial Regex RegexClubName();
}

/*
 * Holds a plate's file path and Guid, both fixed once constructed, and formats them as a headed
 * multi-line text block; it carries no persistence mapping attributes.
 */
using System.Text;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Entities;

namespace MelraLin.MotionCatalyst.DomainModel.Entities;

public class PlateInfo(
    string filePath,
    Guid id
) : EntityBaseClass
{
    public string FilePath { get; } = filePath;
    public Guid Id { get; } = id;
    
    public override string ToString()
    {
        var x = new StringBuilder();
        x.AppendLine(" -- PlateInfo object ---");
        x.AppendLine($"Id: {Id}");
        x.AppendLine($"File path: {FilePath}");

        return x.ToString();
    }
}

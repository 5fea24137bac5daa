/*
 * Runtime float node; Increment is nullable, so a node can report having no step size.
 */
namespace MelraLin.Video.GenICam;

public interface IGenICamNodeFloat : IGenICamValueNode
{
    double? Increment { get; }

    double Max { get; }

    double Min { get; }

    string Unit { get; }

    double Value { get; set; }
}

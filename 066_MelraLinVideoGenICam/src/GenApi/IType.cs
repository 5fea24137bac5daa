/*
 * Minimal contract that exposes only a settable Name string.
 */
namespace MelraLin.Video.GenICam.GenApi;

public interface IType
{
    string Name { get; set; }
}

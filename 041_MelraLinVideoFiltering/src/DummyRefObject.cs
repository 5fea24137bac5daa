/*
 * RefObjectBase whose Use and Release do nothing, always returning zero.
 */
namespace MelraLin.Video.Filtering;

using MelraLin.Utils.Utils;

public sealed class DummyRefObject : RefObjectBase
{
    public override long Release()
    {
        return 0;
    }

    public override long Use()
    {
        return 0;
    }
}

/*
 * Supplies the fixed component-mapping value used for every input texture's shader resource view.
 */
using SharpDX.Direct3D12;

namespace MelraLin.Video.Filtering.DirectX;

static class D3DXUtilities
{
    public static int DefaultComponentMapping() => 5768;
}

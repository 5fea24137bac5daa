namespace MeXCore
{
    /// <summary>
    /// 3D views are managed like 2D ones; the level adds no operations of its own.
    /// </summary>
    internal interface Manager3D : Manager2D
    {
    }
}

namespace MelraLin.Collect.BrisaVo
{
    /// <summary>
    /// Supplies the known plate pairings used by the BrisaVo collection code.
    /// </summary>
    public interface IBrisaVoPlatePairs
    {
        BrisaVoKnownPlatePairs GetKnownPairs();
    }
}

using MelraLin.Collect.Core.PressurePad;

namespace MelraLin.Collect.Core.PressurePad.Versions;

public interface IBrisaVoBalancePlate
{
    /// <summary>
    /// Identifies the balance plate model this BrisaVo hardware reports.
    /// </summary>
    BalancePlateVersionEnum BalancePlateVersion { get; }
}

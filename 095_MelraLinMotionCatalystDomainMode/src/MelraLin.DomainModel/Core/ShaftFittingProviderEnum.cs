namespace MelraLin.DomainModel.Core;

/// <summary>
/// The service that gave a shaft fitting.
/// </summary>
public enum ShaftFittingProviderEnum
{
    None = 0,
    PelviRa
}

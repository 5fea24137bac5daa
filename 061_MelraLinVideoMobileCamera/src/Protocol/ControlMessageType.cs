namespace MelraLin.Video.MobileCamera.Protocol;

/// <summary>
/// Control message types for the control stream.
/// </summary>
public enum ControlMessageType : byte
{
    /// <summary>Client command (Dev Station → Mobile).</summary>
    Command = 1,

    /// <summary>Server status update (Mobile → Dev Station).</summary>
    Status = 2,

    /// <summary>Event notification.</summary>
    Event = 3,

    /// <summary>Settings synchronization.</summary>
    Settings = 4,

    /// <summary>Pairing exchange request (Mobile → Dev Station).</summary>
    PairingRequest = 16,

    /// <summary>Pairing exchange response (Dev Station → Mobile).</summary>
    PairingResponse = 17,

    /// <summary>Pairing completion confirmation.</summary>
    PairingComplete = 18,
}

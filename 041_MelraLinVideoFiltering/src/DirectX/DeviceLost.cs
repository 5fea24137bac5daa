namespace MelraLin.Video.Filtering.DirectX;

/// <summary>
/// Shared interpretation of HRESULTs reported after GPU resources or graphics engines have invalidated. Raw values are
/// compared rather than mapped to DXGI/D2D1 error enums, so this has no compile-time dependency on
/// DXGI, Direct2D, Direct3D11, or Direct3D12 headers.
/// </summary>
public static class DeviceLost
{
    public const int DxgiErrorDeviceRemoved = unchecked((int)0x887A0005);
    public const int DxgiErrorDeviceHung = unchecked((int)0x887A0006);
    public const int DxgiErrorDeviceReset = unchecked((int)0x887A0007);
    public const int DxgiErrorDriverInternalError = unchecked((int)0x887A0020);
    public const int D2DErrRecreateTarget = unchecked((int)0x8899000C);
    public const int ErrorOutOfMemory = unchecked((int)0x8007000E);

    /// <summary>
    /// Whether the HRESULT means the adapter or device stopped working (removed, hung, reset, driver internal error),
    /// as opposed to a resource that merely needs to be re-created.
    /// </summary>
    public static bool IsDeviceLost(int hresult) =>
        hresult is DxgiErrorDeviceRemoved or DxgiErrorDeviceHung or DxgiErrorDeviceReset or DxgiErrorDriverInternalError or D2DErrRecreateTarget;

    /// <summary>Whether the exception, or any exception nested inside it, reports a lost device.</summary>
    public static bool IsDeviceLost(Exception exception) => HasHresult(exception, IsDeviceLost);

    /// <summary>Whether the exception (or any nested exception) reports an out-of-memory failure.</summary>
    public static bool IsOutOfMemory(Exception exception) =>
        HasHresult(exception, static hresult => hresult == ErrorOutOfMemory);

    /// <summary>
    /// The search walks the InnerException chain. At an AggregateException it searches every inner
    /// exception recursively and stops walking that chain, returning that result whether or not a
    /// match was found.
    /// </summary>
    private static bool HasHresult(Exception exception, Func<int, bool> match)
    {
        for (Exception? current = exception; current is not null; current = current.InnerException)
        {
            // Only SharpDXException carries a result code here. Other exception types in the chain
            // never match, even if they report the same HRESULT.
            if (current is SharpDX.SharpDXException sharpDx && match(sharpDx.ResultCode.Code))
                return true;
            if (current is AggregateException aggregate)
                return aggregate.InnerExceptions.Any(inner => HasHresult(inner, match));
        }

        return false;
    }

    /// <summary>
    /// Bundles both attempts behind a lost-device failure when the D3D11 fallback also fails, so the original diagnostic
    /// is not replaced by the secondary one.
    /// </summary>
    public static AggregateException FallbackFailedAfterDeviceLost(Exception deviceLostFailure, Exception fallbackFailure) =>
        new(
            "D3D11 device creation failed after the D3D12 attempt reported that the GPU device was lost",
            deviceLostFailure,
            fallbackFailure);
}

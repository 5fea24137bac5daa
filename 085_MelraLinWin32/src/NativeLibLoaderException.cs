namespace MelraLin.Win32;

/// <summary>
/// Thrown when a native library that ships with the program cannot be found or loaded.
/// </summary>
public class NativeLibLoaderException : Exception
{
    public NativeLibLoaderException(string message)
        : base(message)
    {
    }

    public NativeLibLoaderException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

// Structure for calls that require a security descriptor
public struct SECURITY_ATTRIBUTES  {

    /// <summary>
    /// Field order must stay as it is, because the struct is passed by ref to CreatePipe.
    /// </summary>
    public int nLength;
    public int lpSecurityDescriptor;
    public int bInheritHandle;

}

namespace TelnoRen.Services.Logging
{
    /// <summary>
    /// Turns a verb ("Loading", "Loaded") into the text logged for it.
    /// </summary>
    public delegate string LogTimedHandler(string verb);
}

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// State of the connection to the radar. A manager whose library is not loaded reports
    /// IosClosed.
    /// </summary>
    public enum IoStatusEnum
    {
        IosClosed,
        IosOpening,
        IosOpened,
        IosClosing
    }
}

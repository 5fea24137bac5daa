namespace MelraLin.ObvaNex.Client
{
    /// <summary>
    /// Identifies one long-duration activity: EnterLongDurationActivity hands it out and
    /// LeaveLongDurationActivity takes it back to end that same activity.
    /// </summary>
    public interface ILongDurationActivityCookie
    {
    }
}

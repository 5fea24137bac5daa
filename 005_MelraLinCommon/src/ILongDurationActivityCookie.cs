namespace MelraLin.Common
{
    /// <summary>
    /// Stands for one entered long-duration activity; the same cookie is handed back to leave it.
    /// </summary>
    public interface ILongDurationActivityCookie
    {
    }
}

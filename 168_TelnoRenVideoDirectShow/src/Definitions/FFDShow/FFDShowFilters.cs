namespace TelnoRen.Video.DirectShow.Definitions.FFDShow
{
    /// <summary>
    /// Has no members.
    /// </summary>
    public class FFDShowFilters
    {
        public FFDShowFilters()
        {
        }
    }
}

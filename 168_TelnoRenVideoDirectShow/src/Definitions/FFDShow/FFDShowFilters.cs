/*
 * Declares the partial FFDShowFilters class with an empty parameterless constructor.
 */
namespace TelnoRen.Video.DirectShow.Definitions.FFDShow
{
    public partial class FFDShowFilters
    {
        public FFDShowFilters()
        {
        }
    }
}

/*
 * An empty class with only a public parameterless constructor and no state.
 */
using DirectShowLib;

namespace TelnoRen.Video.DirectShow.Definitions.Elecard
{
    public class ElecardFilters
    {
        public ElecardFilters()
        {
        }
    }
}

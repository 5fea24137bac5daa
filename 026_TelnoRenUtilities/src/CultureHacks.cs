/*
 * Makes the invariant culture the default thread culture, but only when the current culture is
 * th-TH.
 */
using System.Globalization;

namespace TelnoRen.Utilities;

public class CultureHacks
{
    public static void UseInvariantCultureIfThai()
    {
        if (CultureInfo.CurrentCulture.Name != "th-TH")
        {
            return;
        }

        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
    }
}

/*
 * Lists the system's video input devices and keeps only those whose names contain one of the
 * WhiteList substrings, returning them as a new list.
 */
using System.Collections.Generic;
using System.Linq;
using DirectX.Capture;

namespace TelnoRen.Video.DirectShow
{
    public class DVCameraEnumerator
    {
        /// <summary>
        /// Device to find, could be switched to regex
        /// </summary>

        public static string[] WhiteList = new string[] { "DV", "AV/C" };

        public static List<Filter> Cameras()
        {
            var devices = new Filters().VideoInputDevices;
            var dvCamerasFound = devices.Cast<Filter>().ToList();
            // Matching uses string.Contains, so it is case-sensitive and "dv" in lowercase does
            // not match; an empty WhiteList returns no devices.
            var safeFilters = from filter in dvCamerasFound
                              select new {filter=filter, safe=(from a in WhiteList
                                               where filter.Name.Contains(a) select a).Any()} into f
                              where f.safe
                              select f.filter;
            return safeFilters.ToList();
        }
    }
}

using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.DirectShow.Misc
{
	public static partial class DSFilterEnumerator
	{
		/// <summary>
		/// Known windows video device filter names:
		/// "A.M. Protocol WiFi Device"
		/// "Deluxe File IO Filter"
		/// "Digital Video Camcorder"
		/// "Elgato HD"
		/// "Life View FlyVideo II PCI"
		/// "Sigma IR-313"
		/// "Sony DVCam"
		/// "USB 2.0 BLACK MAGIC"
		/// "USB2.0 Video (By Generalplus)"
		/// "USB2.0_TVpower_PAL"
		/// "Webcam"
		/// </summary>
		public static IEnumerable<DSFilterInfo> GetVideoDevices()
		{
			// Filters the enumeration to the video input device category; the null second argument
			// is passed through as given and applies no further filter here.
			return GetFilters(FilterCategory.VideoInputDevice, null);
		}
	}
}

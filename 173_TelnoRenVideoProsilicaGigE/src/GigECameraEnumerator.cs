/*
 * Initializes the Pv library and polls the camera list up to three times, sleeping 100 ms after
 * each try, until at least one camera is reported, then wraps each entry with a nonzero UniqueId
 * in a GigECamera.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Prosilica.GigE.PvNet;

namespace TelnoRen.Video.Prosilica.GigE
{
    public class GigECameraEnumerator
    {
        public static List<GigECamera> Cameras()
        {
            Pv.Initialize();
            var camList = new tCameraInfo[10];
            uint numFound = 0;
            var numRetries = 0;
            while (numFound == 0 && numRetries++ < 3)
            {
                numFound = Pv.CameraList(camList, 10, ref numFound);
                Thread.Sleep(100);
            }
            return
                camList.Where(info => info.UniqueId != 0).Select(
                    info => new GigECamera(info)).ToList();
        }
    }
}

/*
 * A labeled group of thumbnail images from one output.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto.Zencoder
{
    public class NotificationThumbnail
    {
        public string label { get; set; }

        public List<ThumbImage> images { get; set; }
    }
}

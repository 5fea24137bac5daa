/*
 * One produced output of a job: its media details, label, URL, checksum, any error message and
 * thumbnail groups.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto.Zencoder
{
    public class NotificationOutput
    {
        public int height { get; set; }

        public int audio_sample_rate { get; set; }

        public double rame_rate { get; set; }

        /// <summary>
        /// Several figures here are strings, unlike the int fields of NotificationJobInput:
        /// channels, audio and total bitrate, and id.
        /// </summary>
        public string channels { get; set; }
        
        public int duration_in_ms { get; set; }

        public int video_bitrate_in_kbps { get; set; }

        public string video_codec { get; set; }

        public string format { get; set; }
        
        public string audio_codec { get; set; }

        public string label { get; set; }
        
        public int file_size_in_bytes { get; set; }

        public int width { get; set; }

        public string audio_bitrate_in_kbps { get; set; }

        public string id { get; set; }
        
        public string total_bitrate_in_kbps { get; set; }

        public string state { get; set; }
        
        /// <summary>
        /// Address of the produced file.
        /// </summary>
        public string url { get; set; }

        public string md5_checksum { get; set; }

        public string error_message { get; set; }

        /// <summary>
        /// Each NotificationThumbnail groups its images under a label.
        /// </summary>
        public List<NotificationThumbnail> thumbnails { get; set; }
    }
}

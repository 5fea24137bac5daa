/*
 * Measured properties of a job's input file: dimensions, rates, codecs, format, size, checksum and
 * state, named in snake_case.
 */
namespace MelraLin.ObvaNex.Dto.Zencoder
{
    public class NotificationJobInput
    {
        public int height { get; set; }
        public int audio_sample_rate { get; set; }
        public decimal frame_rate { get; set; }
        public int channels { get; set; }
        /// <summary>
        /// Length in milliseconds as an int; 90 seconds arrives as 90000.
        /// </summary>
        public int duration_in_ms { get; set; }
        public int video_bitrate_in_kbps { get; set; }
        public string video_codec { get; set; }
        public string format { get; set; }
        public string audio_codec { get; set; }
        /// <summary>
        /// Held as int, so it covers sizes up to 2,147,483,647 bytes.
        /// </summary>
        public int file_size_in_bytes { get; set; }
        public int width { get; set; }
        public int audio_bitrate_in_kbps { get; set; }
        public int id { get; set; }
        public string state { get; set; }
        public int total_bitrate_in_kbps { get; set; }
        public string md5_checksum { get; set; }
    }
}

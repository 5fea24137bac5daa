/*
 * Describes one stored data file for download: its type, download URL, original name and device
 * identifiers.
 */
using MelraLin.ObvaNex.Dto.Enums;

namespace MelraLin.ObvaNex.Dto
{
    public class DataFilesDownloadInfoDto
    {
        public DataFileType DataFileType { get; set; }
        public string DownloadUrl { get; set; }
        public string OriginalFileName { get; set; }
        public string DeviceId { get; set; }
        public string LayoutDeviceId { get; set; }
    }
}

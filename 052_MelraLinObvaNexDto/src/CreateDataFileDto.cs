/*
 * Describes one data file to register for a recording, by type, file name and device identifiers.
 */
using MelraLin.ObvaNex.Dto.Enums;

namespace MelraLin.ObvaNex.Dto
{
    public class CreateDataFileDto
    {
        public int RecordingId { get; set; }
        /// <summary>
        /// Spelled DataFiletype, so its serialized name differs in casing from DataFileType in
        /// DataFilesDownloadInfoDto.
        /// </summary>
        public DataFileType DataFiletype { get; set; }
        public string OriginalFileName { get; set; }
        public string DeviceId { get; set; }
        public string LayoutDeviceId { get; set; }
    }
}

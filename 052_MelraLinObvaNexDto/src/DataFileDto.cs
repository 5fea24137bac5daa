/*
 * Groups a data file with its type and two device identifiers as plain settable properties, with
 * no validation.
 */
using MelraLin.ObvaNex.Dto.Enums;
using System.IO;

namespace MelraLin.ObvaNex.Dto
{
    public class DataFileDto
    {
        public DataFileType DataFileType { get; set; }

        public FileInfo File { get; set; }

        public string DeviceId { get; set; }

        public string LayoutDeviceId { get; set; }
    }
}

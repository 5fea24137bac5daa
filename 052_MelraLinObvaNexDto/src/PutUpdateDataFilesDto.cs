/*
 * Batch of UpdateDataFileDto entries, each pairing a file id with its upload status.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
	public class PutUpdateDataFilesDto
	{
        public List<UpdateDataFileDto> UpdateDataFiles { get; set; }
    }
}

/*
 * Wraps a list of file creation requests for one call, and a list of created files returned for
 * it.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class PostCreateDataFileDto
    {
        public List<CreateDataFileDto> CreateDataFileDtos { get; set; }
    }

    public class CreateDataFileResponseDto
    {
        public List<CreatedDataFileDto> CreatedDataFiles { get; set; }
    }
}

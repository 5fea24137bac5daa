/*
 * Pairs a video clip DTO with a local IFile and an integer local id; the DTO can be replaced later
 * while the file and id stay fixed.
 */
using MelraLin.FileSystem;
using MelraLin.ObvaNex.Dto;

namespace MelraLin.ObvaNex.Client.Api
{
    public class VideoClipDtoHelper
    {
        public VideoClipDtoHelper(IFile videoFilePath, int localId, VideoClipInfoDto dto)
        {
            VideoFilePath = videoFilePath;
            LocalId = localId;
            Dto = dto;
        }

        public VideoClipInfoDto Dto { get; set; }
        public int LocalId { get; }
        public IFile VideoFilePath { get; }
    }
}

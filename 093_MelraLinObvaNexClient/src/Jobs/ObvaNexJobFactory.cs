/*
 * Builds recording upload jobs that all share the factory's repository. A job keeps a reference to
 * the factory rather than to the repository. It reads OnlineRepository only when its work starts,
 * so replacing the property affects jobs that were created but have not run yet.
 */
using System;
using System.Collections.Generic;
using MelraLin.FileSystem;
using MelraLin.Networking;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;

namespace MelraLin.ObvaNex.Client.Jobs
{
    public class ObvaNexJobFactory : IObvaNexJobFactory
    {
        public IObvaNexRepository OnlineRepository { get; set; }

        public ObvaNexJobFactory(IObvaNexRepository onlineRepository)
        {
            this.OnlineRepository = onlineRepository;
        }

        public RecordingDtoUploadJob CreateUploadPublishRecordingJob(
            PostRecordingDto recording,
            IFile recordingThumbnailFile,
            List<VideoClipDtoHelper> videoClips,
            IProgress<IDataSendProgress> progress,
            List<(DataFileType fileType, IFile file)> dataFiles,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Arguments pass through unchanged; the job constructor rejects a null recording and a
            // null or empty clip list.
            return new RecordingDtoUploadJob(this, recording, recordingThumbnailFile,videoClips, progress, dataFiles, cancellationToken);
        }
    }
}

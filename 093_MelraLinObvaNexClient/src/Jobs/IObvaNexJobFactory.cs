/*
 * Builds the job that uploads and publishes a recording, and exposes a settable online repository.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MelraLin.FileSystem;
using MelraLin.Networking;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;

namespace MelraLin.ObvaNex.Client.Jobs
{
    public interface IObvaNexJobFactory
    {
        IObvaNexRepository OnlineRepository { get; set; }

        /// <summary>
        /// Data files arrive as a list of named tuples pairing each DataFileType with its IFile,
        /// next to video clip helpers, the thumbnail and a progress sink; only the token has a
        /// default.
        /// </summary>
        RecordingDtoUploadJob CreateUploadPublishRecordingJob(PostRecordingDto recording, IFile recordingThumbnailFile,
            List<VideoClipDtoHelper> videoClips, IProgress<IDataSendProgress> progress, List<(DataFileType fileType, IFile file)> dataFiles, CancellationToken cancellationToken = default(CancellationToken));
    }
}

/*
 * Creates a recording through the API and uploads its data files, video clips and optional
 * thumbnail to the URLs the API returns. It then publishes the recording and marks the data files
 * as done. The order is fixed: uploads need the recording ID and URLs from the create call, and
 * publishing waits for all uploads. Every upload job is paired with its own progress object, and
 * the group runs one job after another under the job's overall Progress. The result holds the
 * create response and the recording read back at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.FileSystem;
using MelraLin.Job.BaseJob;
using MelraLin.Networking;
using MelraLin.Networking.Jobs;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.Api.Recording;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;

namespace MelraLin.ObvaNex.Client.Jobs
{
    public class RecordingDtoUploadJob : BaseProgressJob<IDataSendProgress, CreateAndUploadRecordingResult>
    {
        private readonly ObvaNexJobFactory _obvaNexJobFactory;
        private readonly List<(DataFileType fileType, IFile file)> _dataFiles;

        public RecordingDtoUploadJob(
            ObvaNexJobFactory obvaNexJobFactory,
            PostRecordingDto recording,
            IFile recordingThumbnailFile,
            List<VideoClipDtoHelper> videoClips,
            IProgress<IDataSendProgress> progress,
            List<(DataFileType fileType, IFile file)> dataFiles,
            CancellationToken cancellationToken)
            : base(progress, cancellationToken)
        {
            // Only the clip list is required; a null thumbnail or a null data-file list skips that
            // part of the upload.
            if (videoClips == null || videoClips.Count == 0)
            {
                throw new ArgumentException("Cannot be null or empty.", nameof(videoClips));
            }

            Recording = recording ?? throw new ArgumentNullException(nameof(recording));
            RecordingThumbnailFile = recordingThumbnailFile;
            VideoClips = videoClips;
            _dataFiles = dataFiles;
            _obvaNexJobFactory = obvaNexJobFactory;
        }

        public PostRecordingDto Recording { get; private set; }

        public IFile RecordingThumbnailFile { get; private set; }

        public List<VideoClipDtoHelper> VideoClips { get; private set; }

        protected override async Task<CreateAndUploadRecordingResult> DoWork(
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var onlineRepository = _obvaNexJobFactory.OnlineRepository;

            // This response supplies the recording ID, the per-clip upload URLs and the thumbnail
            // upload URL used below.
            var createRecordingResult = await onlineRepository.CreateRecordingInApiAsync(Recording, cancellationToken);

            var result = new CreateAndUploadRecordingResult
            {
                CreateRecordingResult = createRecordingResult
            };

            // A zero or negative ID ends the job before any upload job is built.
            if (createRecordingResult.RecordingId <= 0)
            {
                throw new Exception("Online recording ID was invalid or not set.");
            }

            // Keyed by upload job, so each job keeps the progress object it was created with.
            var jobs = new Dictionary<IFileUploadJob, Progress<IDataSendProgress>>();
            var createdDataFiles = new List<CreatedDataFileDto>();

            if (_dataFiles != null)
            {
                // One entry is sent per local data file, carrying its name and the new recording
                // ID, all in a single request.
                var createDataFileDtos = _dataFiles.Select(d => new CreateDataFileDto
                {
                    DataFiletype = d.fileType,
                    OriginalFileName = GetFileName(d.file),
                    RecordingId = createRecordingResult.RecordingId
                }).ToList();

                var apiClient = onlineRepository.CreateApiClient();

                var createdDataFileResult = await apiClient.CreateDataFileAsync(
                    new PostCreateDataFileDto
                    {
                        CreateDataFileDtos = createDataFileDtos
                    }, cancellationToken);

                // Created entries are matched back to local files by original file name. Each
                // local file is matched at most once, so files of the same name are taken in order,
                // and an unmatched name yields a default tuple with a null file.
                var unmatchedDataFiles = _dataFiles.ToList();
                foreach (var createdDataFileDto in createdDataFileResult.Data.CreatedDataFiles)
                {
                    var dataFileTuple = unmatchedDataFiles.FirstOrDefault(d => d.file.Name == createdDataFileDto.OriginalFileName);
                    unmatchedDataFiles.Remove(dataFileTuple);

                    var dataFileSendProgress = new Progress<IDataSendProgress>();

                    // The upload job gets its own API client and is collected here, then handed to
                    // UploadJobsSequentially below.
                    var uploadClipJob = onlineRepository.CreateApiClient().UploadFileToBlobService(
                        new Uri(createdDataFileDto.UploadUrl), dataFileTuple.file, dataFileSendProgress, cancellationToken);

                    jobs[uploadClipJob] = dataFileSendProgress;
                }

                // The status update after publishing covers exactly these entries; with no data
                // files the list stays empty and an empty update is sent.
                createdDataFiles = createdDataFileResult.Data.CreatedDataFiles;
            }

            foreach (var uploadInfo in createRecordingResult.VideoClipUploadInfos)
            {
                // Cancellation is checked once per clip before its upload job is built.
                cancellationToken.ThrowIfCancellationRequested();

                // Clips are matched by LocalId and the first match wins; an upload info without a
                // local clip throws before the sequential upload step.
                var videoClip =
                    VideoClips.FirstOrDefault(v => v.LocalId == uploadInfo.VideoClipLocalId);

                if (videoClip == null)
                {
                    throw new Exception("Could not find a matching local ID for video clip in API response.");
                }

                var clipSendProgress = new Progress<IDataSendProgress>();

                var uploadClipJob = onlineRepository.CreateApiClient().UploadFileToBlobService(
                    new Uri(uploadInfo.UploadUrl), videoClip.VideoFilePath, clipSendProgress, cancellationToken);

                jobs[uploadClipJob] = clipSendProgress;
            }

            // The thumbnail upload URL is only read when a local thumbnail was given.
            if (RecordingThumbnailFile != null)
            {
                var thumbSendProgress = new Progress<IDataSendProgress>();

                var uploadThumbnailJob = onlineRepository.CreateApiClient().UploadFileToBlobService(
                    new Uri(createRecordingResult.RecordingThumbnailUploadInfos.UploadUrl), RecordingThumbnailFile,
                    thumbSendProgress, cancellationToken);
                jobs[uploadThumbnailJob] = thumbSendProgress;
            }

            // If this await throws, the recording is not published and no data-file status is
            // updated.
            await FileUploadJobUtilities.UploadJobsSequentially(jobs, Progress);

            await onlineRepository.PublishRecording(createRecordingResult.RecordingId, cancellationToken);

            // Every data file the API created is marked Done, with no per-file upload check.
            var updateDataFilesRecords = createdDataFiles.Select(d => new UpdateDataFileDto
            {
                DataFileId = d.DataFileId,
                UploadStatus = UploadStatus.Done
            }).ToList();

            await onlineRepository.CreateApiClient().UpdateDataFileAsync(new PutUpdateDataFilesDto
            {
                UpdateDataFiles = updateDataFilesRecords
            }, cancellationToken);

            // Read back after publishing, so the stored DTO reflects the published recording.
            result.RecordingDto = await onlineRepository.GetRecordingFromIdAsync(createRecordingResult.RecordingId, cancellationToken, true);

            return result;
        }

        /// <summary>
        /// This is the same Name the matching loop compares with OriginalFileName, so the names
        /// sent and the names matched agree.
        /// </summary>
        private string GetFileName(IFile file)
        {
            return file.Name;
        }
    }
}

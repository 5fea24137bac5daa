/*
 * Uploads one recording in a fixed order. It first creates the recording on the server, because
 * the recording ID and the video and thumbnail upload URLs come from that response. Next it
 * registers the data files and gets their upload URLs. The blob uploads for data files, video
 * clips and the thumbnail are collected in one dictionary that maps each job to its own progress
 * reporter, and an injectable delegate runs them, sequentially by default. Only after the uploads
 * finish does it publish the recording, mark the data files as uploaded and fetch the finished
 * recording.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Networking;
using MelraLin.Networking.Jobs;
using MelraLin.ObvaNex.Client;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.Api.Recording;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Online;

public sealed class RecordingUploadJob
{
  private readonly IObvaNexRepository _repository;
  private readonly PostRecordingDto _recording;
  private readonly FileInfo _recordingThumbnailFile;
  /// <summary>
  /// Matched against the server response by LocalId.
  /// </summary>
  private readonly List<VideoClipDtoHelper> _videoClips;
  private readonly IProgress<IDataSendProgress> _progress;
  /// <summary>
  /// Only entries that have a file are kept, so every later d.File access can rely on it being
  /// present.
  /// </summary>
  private readonly List<DataFileDto> _dataFiles;
  private readonly CancellationToken _cancellationToken;
  private readonly UploadFiles _uploadFiles;

  /// <summary>
  /// Gets every upload job with its own progress reporter plus the overall reporter. Passing a
  /// different delegate changes how the jobs are run.
  /// </summary>
  public delegate Task UploadFiles(
      Dictionary<IFileUploadJob, Progress<IDataSendProgress>> fileUploadJobs,
      IProgress<IDataSendProgress> progress);

  public RecordingUploadJob(IObvaNexRepository repository,
    PostRecordingDto recording,
    FileInfo recordingThumbnailFile,
    List<VideoClipDtoHelper> videoClips,
    IProgress<IDataSendProgress> progress,
    List<DataFileDto> dataFiles,
    CancellationToken cancellationToken,
    UploadFiles uploadFiles = null)
  {
    // At least one video clip is required. The thumbnail and data files are optional, and null
    // data files become an empty list.
    if (videoClips == null || videoClips.Count == 0)
    {
      throw new ArgumentException("Cannot be null or empty.", nameof(videoClips));
    }

    _repository = repository ?? throw new ArgumentNullException(nameof(repository));
    _recording = recording ?? throw new ArgumentNullException(nameof(recording));
    _progress = progress ?? throw new ArgumentNullException(nameof(progress));
    _recordingThumbnailFile = recordingThumbnailFile;
    _videoClips = videoClips;
    _dataFiles = dataFiles?.Where(d => d.File != null).ToList() ?? [];
    _cancellationToken = cancellationToken;
    _uploadFiles = uploadFiles ?? FileUploadJobUtilities.UploadJobsSequentially;
  }

  public async Task<CreateAndUploadRecordingResult> RunAsync()
  {
    var client = _repository.CreateApiClient();

    var createdRecording = await _repository.CreateRecordingInApiAsync(_recording, _cancellationToken);
    // Zero or a negative ID counts as a failed creation, because the later steps build on this ID.
    if (createdRecording == null || createdRecording.RecordingId <= 0)
    {
      throw new InvalidOperationException("Online recording ID was invalid or not set.");
    }

    var fileUploads = new Dictionary<IFileUploadJob, Progress<IDataSendProgress>>();
    // Data files are registered before the video clips are queued, so their upload jobs come first
    // in the dictionary.
    var createdDataFiles = await CreateDataFilesAsync(client, createdRecording.RecordingId, fileUploads);
    AddVideoClipUploads(client, createdRecording, fileUploads);
    AddThumbnailUpload(client, createdRecording, fileUploads);

    await _uploadFiles(fileUploads, _progress);
    // Publishing happens only after every queued upload has finished, and any upload failure skips
    // it.
    await _repository.PublishRecording(createdRecording.RecordingId, _cancellationToken);
    // Marking the data files comes after publishing, so an exception while publishing leaves them
    // unmarked.
    await MarkDataFilesUploadedAsync(client, createdDataFiles);

    var recording = await _repository.GetRecordingFromIdAsync(createdRecording.RecordingId, _cancellationToken, true);

    return new CreateAndUploadRecordingResult()
    {
      CreateRecordingResult = createdRecording,
      RecordingDto = recording
    };
  }

  private async Task<List<CreatedDataFileDto>> CreateDataFilesAsync(
      IObvaNexApiClient client,
      int recordingId,
      Dictionary<IFileUploadJob, Progress<IDataSendProgress>> fileUploads)
  {
    if (_dataFiles.Count == 0)
    {
      // With no data files, no server call is made and nothing is queued.
      return [];
    }

    // All data files are registered in a single batch request. The files are identified only by
    // file name, without a directory.
    var request = new PostCreateDataFileDto()
    {
      CreateDataFileDtos = _dataFiles.Select(d => new CreateDataFileDto()
      {
        DataFiletype = d.DataFileType,
        OriginalFileName = d.File.Name,
        RecordingId = recordingId,
        DeviceId = d.DeviceId,
        LayoutDeviceId = d.LayoutDeviceId
      }).ToList()
    };

    var response = client.VerifyResponse(
        await client.CreateDataFileAsync(request, _cancellationToken), "CreateDataFileAsync");

    if (response?.CreatedDataFiles == null)
    {
      throw new InvalidOperationException(
          "The data file response did not list any created data files.")
          .AddData(recordingId, nameof(recordingId));
    }

    // Each created entry is mapped back to a local file by name and gets its own upload. Local
    // files that the response leaves out are not uploaded.
    foreach (var createdDataFile in response.CreatedDataFiles)
    {
      var dataFile = _dataFiles.FirstOrDefault(
          d => d.File.Name == createdDataFile.OriginalFileName);

      if (dataFile == null)
      {
        throw new InvalidOperationException(
            "The data file response named a file that was not part of the request.")
            .AddData(createdDataFile.OriginalFileName,
                $"{nameof(createdDataFile)}.{nameof(createdDataFile.OriginalFileName)}");
      }

      QueueUpload(client, createdDataFile.UploadUrl, new MelraLin.FileSystem.DiskFile(dataFile.File), fileUploads);
    }

    return response.CreatedDataFiles;
  }

  private void AddVideoClipUploads(
      IObvaNexApiClient client,
      PostRecordingSuccessDto createdRecording,
      Dictionary<IFileUploadJob, Progress<IDataSendProgress>> fileUploads)
  {
    // A recording always has clips, so a missing upload list is treated as a server error and not
    // as an empty one.
    if (createdRecording.VideoClipUploadInfos == null)
    {
      throw new InvalidOperationException(
          "The recording response did not include video clip upload URLs.")
          .AddData(createdRecording.RecordingId, $"{nameof(createdRecording)}.{nameof(createdRecording.RecordingId)}");
    }

    foreach (var uploadInfo in createdRecording.VideoClipUploadInfos)
    {
      // Cancellation is checked before each clip is queued, so a long list can stop partway
      // through.
      _cancellationToken.ThrowIfCancellationRequested();
      var videoClip = _videoClips.FirstOrDefault(v => v.LocalId == uploadInfo.VideoClipLocalId);

      if (videoClip == null)
      {
        throw new InvalidOperationException("Could not find a matching local ID for video clip in API response.")
            .AddData(uploadInfo.VideoClipLocalId, $"{nameof(uploadInfo)}.{nameof(uploadInfo.VideoClipLocalId)}");
      }

      QueueUpload(client, uploadInfo.UploadUrl, videoClip.VideoFilePath, fileUploads);
    }
  }

  private void AddThumbnailUpload(
      IObvaNexApiClient client,
      PostRecordingSuccessDto createdRecording,
      Dictionary<IFileUploadJob, Progress<IDataSendProgress>> fileUploads)
  {
    if (_recordingThumbnailFile == null)
    {
      return;
    }

    // Without a thumbnail URL the upload still goes on with only a warning, unlike missing clip
    // URLs, which throw.
    var uploadUrl = createdRecording.RecordingThumbnailUploadInfos?.UploadUrl;
    if (string.IsNullOrWhiteSpace(uploadUrl))
    {
      Log.Model.Warn("The recording response had no thumbnail upload URL; uploading without a thumbnail");
      return;
    }

    QueueUpload(client, uploadUrl, new MelraLin.FileSystem.DiskFile(_recordingThumbnailFile), fileUploads);
  }

  private void QueueUpload(IObvaNexApiClient client,
    string uploadUrl,
    MelraLin.FileSystem.IFile file,
    Dictionary<IFileUploadJob, Progress<IDataSendProgress>> fileUploads)
  {
    // Each file gets its own reporter, so the upload delegate can follow files one by one.
    var progress = new Progress<IDataSendProgress>();
    // new Uri throws on a malformed URL before any job is created for this file.
    var fileUploadJob = client.UploadFileToBlobService(new Uri(uploadUrl),
        file, progress, _cancellationToken);

    // The indexer is used rather than Add, so a job key that is already present replaces its
    // progress instead of throwing.
    fileUploads[fileUploadJob] = progress;
  }

  private async Task MarkDataFilesUploadedAsync(IObvaNexApiClient client, List<CreatedDataFileDto> createdDataFiles)
  {
    if (createdDataFiles.Count == 0)
    {
      return;
    }

    // Every data file that was created is marked as uploaded in a single batch request.
    var request = new PutUpdateDataFilesDto()
    {
      UpdateDataFiles = createdDataFiles.Select(d => new UpdateDataFileDto()
      {
        DataFileId = d.DataFileId,
        UploadStatus = UploadStatus.Uploaded
      }).ToList()
    };

    client.VerifyResponse(
        await client.UpdateDataFileAsync(request, _cancellationToken), "UpdateDataFileAsync");
  }
}

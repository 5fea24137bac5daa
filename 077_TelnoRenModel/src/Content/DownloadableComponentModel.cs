/*
 * Queues downloads of runtime components for a chosen execution provider. A version string is
 * derived from the provider, and the content service returns the items available for it. Each item
 * whose zip is not already unpacked and complete under the components directory becomes a
 * DownloadableComponentTask, which is both returned and registered with the task model.
 * IsBlobInstalled matches a blob's file name against KnownComponents to find where its unpacked
 * files should be.
 */
using System.Text.RegularExpressions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Content;
using MelraLin.Video.ML.Components;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Content;
using TelnoRen.Model.State;
using TelnoRen.Model.Tasks.Contents;

namespace TelnoRen.Model.Content;

// Inside this namespace the bare name 'Components' would bind the namespace TelnoRen.Model.Components.
using Components = MelraLin.Video.ML.Components.Components;

public partial class DownloadableComponentModel : IDownloadableComponentModel
{
    private IDownloadableContentService _contentService;
    private IApplicationPaths _applicationPaths;
    private TaskModel _taskModel;

    public DownloadableComponentModel(IDownloadableContentService contentService, IApplicationPaths applicationPaths,
        TaskModel taskModel)
    {
        _contentService = contentService;
        _applicationPaths = applicationPaths;
        _taskModel = taskModel;
    }

    /// <summary>
    /// Errors are logged and swallowed, so the caller gets whatever tasks were added before the
    /// failure rather than an exception; a null or empty result from the service returns an empty
    /// list.
    /// </summary>
    public async Task<IList<ITask>> DownloadComponentsAsync(ExecutionProviderEnum provider)
    {
        var tasks = new List<ITask>();

        try
        {
            var versionString = ExtractComponentVersion(provider);
            var diff = await _contentService.GetExecutionProviderComponents(provider, versionString)
                .ConfigureAwait(false);

            if (diff == null || diff.Items.Count == 0)
            {
                Log.Model.Info($"No downloadable components available for {provider} provider.");
                return [];
            }

            foreach (var item in diff.Items)
            {
                // Skipped items produce no task, so the returned list can be empty even when the
                // service offered items.
                if (IsBlobInstalled(item.BlobName))
                {
                    Log.Model.Info(
                        $"Skipping {item.BlobName} for {provider}: its component is already installed");
                    continue;
                }

                var task = new DownloadableComponentTask(
                    new DownloadableComponentItem(item.Title, diff.SasUri, item.BlobName,
                        item.DestinationPath)
                    {
                        Size = item.Size, Sha256 = item.Sha256
                    },
                    _applicationPaths,
                    _contentService
                );

                tasks.Add(task);

                // Each task is both handed back to the caller and registered with the shared task
                // model.
                _taskModel.AddTask(task);
            }
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, $"Failed to download components for {provider} provider");
        }

        return tasks;
    }

    /// <summary>
    /// Only zip blobs can count as installed. For a blob 'tools/Foo.zip' the folder name is 'Foo',
    /// looked up case-insensitively in KnownComponents. The blob is installed when
    /// ComponentsDir/Folder/SubFolder exists and, if FilesToLoad is set, every listed file exists
    /// there. A non-zip blob or an unknown folder counts as not installed and gets a task.
    /// </summary>
    private bool IsBlobInstalled(string blobName)
    {
        if (!Path.GetExtension(blobName).Equals(".zip", StringComparison.OrdinalIgnoreCase))
            return false;
        
        var folder = Path.GetFileNameWithoutExtension(blobName);
        var def = KnownComponents.FirstOrDefault(c => string.Equals(c.Folder, folder, StringComparison.OrdinalIgnoreCase));
        
        if (def is null) return false;
        
        var componentPath = Path.Combine(_applicationPaths.ComponentsDir.FullName, def.Folder, def.SubFolder);
        
        if (!Directory.Exists(componentPath)) return false;
        
        return def.FilesToLoad is null ||
               def.FilesToLoad.All(file => File.Exists(Path.Combine(componentPath, file)));
    }

    /// <summary>
    /// Needs at least one dot between digit groups, so a bare number such as '12' does not match.
    /// </summary>
    [GeneratedRegex(@"\d+(\.\d+)+")]
    private static partial Regex FormattedVersionRegex();

    private string ExtractComponentVersion(ExecutionProviderEnum provider)
    {
        var versionString = provider switch
        {
            ExecutionProviderEnum.CUDA => "NVIDIA_CUDA_12.8",
            ExecutionProviderEnum.TensorRT => "NVIDIA_TENSORRT_10.9.0.34",
            _ => string.Empty
        };

        var match = FormattedVersionRegex().Match(versionString);

        return match.Success ? match.Value : versionString;
    }

    /// <summary>
    /// Components that IsBlobInstalled can recognise; a blob named after none of these always gets
    /// a download task.
    /// </summary>
    private static readonly ComponentDef[] KnownComponents =
    [
        Components.CUDA,
        Components.CUDNN,
        Components.TensorRT,
    ];
}

/*
 * Asks the content service which downloadable components exist for an execution provider at a
 * pinned version, then queues one download task per component in the shared task model. The
 * version string is fixed per provider and trimmed to its dotted number before the query.
 */
using System.Text.RegularExpressions;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Content;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Content;
using TelnoRen.Model.State;
using TelnoRen.Model.Tasks.Contents;

namespace TelnoRen.Model.Content
{
    public partial class DownloadableComponentModel : IDownloadableComponentModel
    {
        private readonly IDownloadableContentService _contentService;
        private readonly IApplicationPaths _applicationPaths;
        private readonly TaskModel _taskModel;

        public DownloadableComponentModel(IDownloadableContentService contentService, IApplicationPaths applicationPaths, TaskModel taskModel)
        {
            _contentService = contentService;
            _applicationPaths = applicationPaths;
            _taskModel = taskModel;
        }

        public async Task<IList<ITask>> DownloadComponentsAsync(ExecutionProviderEnum provider)
        {
            var tasks = new List<ITask>();

            try
            {
                string version = ExtractComponentVersion(provider);
                var result = await _contentService.GetExecutionProviderComponents(provider, version).ConfigureAwait(false);
                // A null or empty answer returns a fresh empty list without queuing anything.
                if (result == null || result.Items.Count == 0)
                {
                    Log.Model.Info($"No downloadable components available for {provider} provider.");
                    return new List<ITask>();
                }
                foreach (var item in result.Items)
                {
                    // Every component shares the result's single SasUri; each task is both
                    // returned to the caller and registered with the task model.
                    var task = new DownloadableComponentTask(new DownloadableComponentItem(item.Title, result.SasUri, item.BlobName, item.DestinationPath),
                        _applicationPaths, _contentService);
                    tasks.Add(task);
                    _taskModel.AddTask(task);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, not thrown; tasks queued before the failure stay in the
                // task model and in the returned list.
                Log.Model.Error(ex, $"Failed to download components for {provider} provider");
            }
            return tasks;
        }

        /// <summary>
        /// Matches digits followed by at least one dot-and-digits group, so a lone number without a
        /// dot does not match.
        /// </summary>
        [GeneratedRegex(@"\d+(\.\d+)+")]
        private static partial Regex FormattedVersionRegex();

        private string ExtractComponentVersion(ExecutionProviderEnum provider)
        {
            var version = provider switch
            {
                ExecutionProviderEnum.CUDA => "NVIDIA_CUDA_12.8",
                ExecutionProviderEnum.TensorRT => "NVIDIA_TENSORRT_10.9.0.34",
                _ => string.Empty
            };
            // For example "NVIDIA_CUDA_12.8" yields "12.8". An unlisted provider gives an empty
            // string, which does not match and is returned unchanged.
            var match = FormattedVersionRegex().Match(version);
            return match.Success ? match.Value : version;
        }
    }
}

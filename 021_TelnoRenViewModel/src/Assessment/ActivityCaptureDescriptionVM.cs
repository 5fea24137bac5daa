/*
 * Loads an embedded JSON description for one activity when the view model is built, and tells the
 * view whether that description and a matching video file exist. The constructor calls ReadFile,
 * which builds a manifest resource name from the activity value and deserializes the resource with
 * invariant culture. On success, ReadFile calls SetPathToVideo, which looks for an .mp4 named
 * after the DTO's EnumName under the working directory. IsWindowClosed raises CloseMediaFile so
 * that a listener can release the media.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using MelraLin.DomainModel.Core;
using MotionCatalyst.Logging;
using Newtonsoft.Json;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ActivityDescriptionDTO;
using TelnoRen.ViewModel.Interfaces.Assessment;

namespace TelnoRen.ViewModel.Assessment;

public sealed class ActivityCaptureDescriptionVM : IActivityCaptureDescriptionVM
{
    private ActivityDescriptionDto? _activityDescriptionDto;

    public ActivityCaptureDescriptionVM(ActivityEnum activityEnum)
    {
        Dto = ReadFile(activityEnum);
    }

    private ActivityDescriptionDto? ReadFile(ActivityEnum activityEnum)
    {
        const string assemblyName = "TelnoRen.ViewModel";
        var assembly = Assembly.Load(assemblyName);
        // The enum's string form is spliced into the name, so each activity needs a resource named
        // after its member followed by "Description.json".
        var resourceName = assemblyName + ".Resources.ActivityDescription." + activityEnum + "Description.json";

        using var stream = assembly.GetManifestResourceStream(resourceName);
        if (stream != null)
        {
            using var reader = new StreamReader(stream);
            var result = reader.ReadToEnd().Trim();
            try
            {
                _activityDescriptionDto = JsonConvert.DeserializeObject<ActivityDescriptionDto>(result, new JsonSerializerSettings
                {
                    Culture = System.Globalization.CultureInfo.InvariantCulture
                });
                if(_activityDescriptionDto != null)
                {
                    HasDescription = true;
                    // SetPathToVideo dereferences _activityDescriptionDto, so it must run only
                    // after the field holds a non-null result.
                    SetPathToVideo();
                    return _activityDescriptionDto;
                }
            }
            catch (Exception ex)
            {
                Log
					.VM.Error(ex,
					"An error occured during JsonConvert deserialization for filename: " +
					activityEnum.ToString());
			}
        }

        // Three cases reach this point and all report no description: a missing resource, JSON
        // that fails to parse (that failure is logged above), and JSON that deserializes to null.
        HasDescription = false;
        return null;
    }

    public void IsWindowClosed()
    {
        CloseMediaFile?.Invoke();
    }

    private void SetPathToVideo()
    {
        // The path uses the DTO's EnumName rather than the enum passed in, and it depends on the
        // process's current directory rather than the assembly location.
        var path = Path.Combine(Environment.CurrentDirectory, "Resources\\ActivityDescriptionVideos\\", _activityDescriptionDto!.EnumName + ".mp4");
        if (Path.Exists(path))
        {
            PathToVideo = path;
            VideoFileFound = true;
        }
        else
        {
            Log
				.VM.Warn("An error occured when setting the path for video " + _activityDescriptionDto.EnumName);
			PathToVideo = string.Empty;
            VideoFileFound = false;
        }
    }

    public string PathToVideo { get; set; }
    public ActivityDescriptionDto? Dto { get; set; }
    public bool HasDescription { get; set; }
    public bool VideoFileFound { get; set; }
    public event Action CloseMediaFile;
}

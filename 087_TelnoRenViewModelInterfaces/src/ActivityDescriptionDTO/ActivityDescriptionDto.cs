/*
 * Maps the JSON shape of an activity description onto properties: Newtonsoft reads each camelCase
 * key named in a JsonProperty attribute, and the "triggers" array fills TriggerList with
 * TriggerResponseDto items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TelnoRen.ViewModel.Interfaces.ActivityDescriptionDTO;

public sealed class ActivityDescriptionDto
{
    public ActivityDescriptionDto() { }

    [JsonProperty(PropertyName = "enumName")]
    public string EnumName { get; set; }

    [JsonProperty(PropertyName = "title")]
    public string Title { get; set; }

    [JsonProperty(PropertyName = "triggers")]
    public List<TriggerResponseDto> TriggerList { get; set; }

    [JsonProperty(PropertyName = "recordingTime")]
    public string RecordingTime { get; set; }

    [JsonProperty(PropertyName = "activityDescription")]
    public string ActivityDescription { get; set; }
}

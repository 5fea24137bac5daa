/*
 * Holds one trigger's title and description, read from the "triggerTitle" and "triggerDescription"
 * JSON keys.
 */
using Newtonsoft.Json;

namespace TelnoRen.ViewModel.Interfaces.ActivityDescriptionDTO;

public sealed class TriggerResponseDto
{

    public TriggerResponseDto() { }


    [JsonProperty(PropertyName = "triggerTitle")]
    public string TriggerTitle { get; set; }

    [JsonProperty(PropertyName = "triggerDescription")]
    public string TriggerDescription { get; set; }
}

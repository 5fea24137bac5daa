/*
 * Converts PersonPoseResult to and from JSON through the private Dto record, which has the same
 * four members and is read and written with the caller's options. Write copies each member into a
 * Dto, turning a null list into an empty one. Read deserializes a Dto and hands its members to the
 * PersonPoseResult constructor.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using PersonPoseResult = MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.PersonPose.PersonPoseResult;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

/// <summary>
/// Writes a <see cref="PersonPoseResult"/> as plain JSON: null lists are written as empty lists,
/// so a stored pose always reads back with all three lists present.
/// </summary>
public sealed class CleanPersonPoseResultConverter : JsonConverter<PersonPoseResult>
{
    /// <summary>
    /// When the JSON has no IsFullDetection property, System.Text.Json uses this parameter default,
    /// so such a pose reads back as a full detection.
    /// </summary>
    private sealed record Dto(
        List<PersonDetectionResult> PersonDetectionResults,
        List<PoseDetectionResult> PoseDetectionResults,
        List<Dictionary<Halpe26Keypoint, Position>> JointDictionaries,
        bool IsFullDetection = true);

    public override PersonPoseResult Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The Dto is a different type from the one this converter handles, so deserializing it
        // with the same options does not call back into Read.
        var dto = JsonSerializer.Deserialize<Dto>(ref reader, options);
        // A JSON null literal gives a null Dto, and Read passes that on as a null result.
        if (dto is null)
            return null;

        return new PersonPoseResult(
            dto.PersonDetectionResults ?? [],
            dto.PoseDetectionResults ?? [],
            dto.JointDictionaries ?? [],
            dto.IsFullDetection);
    }

    public override void Write(Utf8JsonWriter writer, PersonPoseResult value, JsonSerializerOptions options)
    {
        // ToList copies each member into the List that Dto requires.
        var dto = new Dto(
            value.PersonDetectionResults?.ToList() ?? [],
            value.PoseDetectionResults?.ToList() ?? [],
            value.JointDictionaries?.ToList() ?? [],
            value.IsFullDetection);
        // The Dto is serialized rather than the value, so Write is not entered again.
        JsonSerializer.Serialize(writer, dto, options);
    }
}

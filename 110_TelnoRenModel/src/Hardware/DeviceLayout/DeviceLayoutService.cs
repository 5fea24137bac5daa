using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TelnoRen.Model.Hardware.DeviceLayout;

public static class DeviceLayoutService
{
    /// <summary>
    /// The assembly is loaded by name once, at type initialisation. Layout JSON files must be
    /// embedded in it as resources.
    /// </summary>
    private static readonly Assembly Assembly = Assembly.Load("TelnoRen.Model");
    private const string LayoutsDirectory = "TelnoRen.Model.Hardware.DeviceLayout.Layouts.";

    /// <summary>
    /// Angles without units are read as degrees, and lengths without units as centimetres.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        Converters =
        {
            new UnitsNetJsonConverter<UnitsNet.Angle, UnitsNet.Units.AngleUnit>(UnitsNet.Units.AngleUnit.Degree),
            new UnitsNetJsonConverter<UnitsNet.Length, UnitsNet.Units.LengthUnit>(UnitsNet.Units.LengthUnit.Centimeter),
            new UnitsNetArrayJsonConverter<UnitsNet.Angle, UnitsNet.Units.AngleUnit>(UnitsNet.Units.AngleUnit.Degree),
            new UnitsNetArrayJsonConverter<UnitsNet.Length, UnitsNet.Units.LengthUnit>(UnitsNet.Units.LengthUnit.Centimeter),
        }
    };

    /// <summary>
    /// Gets the layout info for the specified sensor plate version and layout name.
    /// </summary>
    /// <param name="sensorPlateVersion">The sensor plate version number.</param>
    /// <param name="layoutName">The name of the layout (spaces will be converted to underscores).</param>
    /// <returns>The deserialized <see cref="LayoutInfo"/>.</returns>
    /// <exception cref="FileNotFoundException">Thrown when the embedded resource is not found.</exception>
    public static LayoutInfo GetLayoutInfo(int sensorPlateVersion, string layoutName)
    {
        // Convert spaces to underscores for resource name matching
        var normalizedLayoutName = layoutName.Replace(' ', '_');
        // For example, version 2 with "Wide Stance" resolves to "2_Wide_Stance.json".
        var fileName = $"{sensorPlateVersion}_{normalizedLayoutName}.json";
        var resourceName = LayoutsDirectory + fileName;

        // A missing resource is raised as FileNotFoundException rather than returning null.
        using var stream = Assembly.GetManifestResourceStream(resourceName) 
            ?? throw new FileNotFoundException($"The embedded resource '{resourceName}' was not found.");
        using var reader = new StreamReader(stream);
        var text = reader.ReadToEnd();

        // The null-forgiving operator assumes the JSON is not the literal null.
        return JsonSerializer.Deserialize<LayoutInfo>(text, Options)!;
    }
}

/*
 * Sensor model tags; ForcePlateSetup assigns SP4C3 to vertical sensors and S9 or S2 to horizontal
 * ones.
 */
namespace TelnoRen.Collect.NI
{
    internal enum SensorModels
    {
        Unknown,
        SP4C3,
        S9,
        S2
    }
}

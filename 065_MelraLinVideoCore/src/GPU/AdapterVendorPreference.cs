/*
 * Chooses which graphics adapter vendor to prefer, or leaves the choice automatic.
 */
namespace MelraLin.Video.Core.GPU;

public enum AdapterVendorPreference
{
	Auto,
	Nvidia,
	Intel,
	Amd,
	Default
}

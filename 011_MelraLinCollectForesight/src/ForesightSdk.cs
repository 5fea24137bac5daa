using TelnoRen.Utilities.Extensions;

namespace MelraLin.Collect.Foresight;

public static class ForesightSdk
{
	/// <summary>Assemblies that make up the Foresight SDK</summary>
	public static readonly IReadOnlyList<string> AssemblyNames =
		["DeviceAPIx64",
			"ForesightSportsx64",
			"FlightEquationAPIx64",
			"ScreenAPIx64"];

	/// <summary>
	/// Ordinal comparison, so names must match exactly, case included.
	/// </summary>
	public static bool IsSdkAssembly(string assemblyName)
	{
		return AssemblyNames.Contains(assemblyName, StringComparer.Ordinal);
	}

	/// <summary>Whether the exception originates only from Foresight SDK assemblies</summary>
	public static bool IsSdkOnlyFault(Exception ex)
	{
		ArgumentNullException.ThrowIfNull(ex);
		// True only if every frame of the exception comes from these assemblies.
		return ex.OriginatesOnlyFrom(IsSdkAssembly);
	}
}

/*
 * Declares a wrong-subnet flag and an automatic forced-IP action.
 */
namespace MelraLin.Video.Spinnaker;

internal interface IGigEAddressNodes
{
	bool IsWrongSubnet { get; }

	void AutoForceIp();
}

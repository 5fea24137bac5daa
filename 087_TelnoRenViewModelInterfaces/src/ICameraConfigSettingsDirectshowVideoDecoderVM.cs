/*
 * Shows video decoder state: a bounded line count, three boolean flags, a TV format picked from a
 * string list, and Update.
 */
namespace TelnoRen.ViewModel.Interfaces
{
	public interface ICameraConfigSettingsDirectshowVideoDecoderVM
	{
		SettingsEntryMinMaxValueVM<int> LinesDetected { get; }

		SettingsEntryBoolValueVM OutputEnable { get; }

		SettingsEntryBoolValueVM SignalDetected { get; }

		SettingsEntryListValueVM<string> TVFormat { get; }

		SettingsEntryBoolValueVM VCRInput { get; }

		void Update();
	}
}


/*
 * Message record carrying the settings category that should be opened.
 */
namespace TelnoRen.Model.Interfaces.Messages;

public sealed record OpenSettingsMenuMessage(SettingsCategory CategoryToOpen);

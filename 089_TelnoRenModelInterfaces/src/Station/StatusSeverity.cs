/*
 * Blocking aliases Error (3) and Neutral aliases Info (1), so ToString may print either name.
 */
namespace TelnoRen.Model.Interfaces.Station;

public enum StatusSeverity { Ready, Info, Warning, Error, Critical, Disabled, Blocking = Error, Neutral = Info }

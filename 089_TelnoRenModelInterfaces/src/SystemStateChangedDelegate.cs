namespace TelnoRen.Model.Interfaces
{
	/// <summary>
	/// Signature for system state transitions, which passes the current state first and the
	/// previous state second.
	/// </summary>
	public delegate void SystemStateChangedDelegate(SystemStateEnum currentState, SystemStateEnum previousState);
}

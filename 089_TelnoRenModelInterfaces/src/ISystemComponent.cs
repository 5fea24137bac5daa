using System;

namespace TelnoRen.Model.Interfaces
{
	/// <summary>
	/// Represents a system component that can be initialized, e.g a hardware device or a service.
	/// </summary>
	public interface ISystemComponent
	{
		/// <summary>
		/// Gets a value indicating whether the system component is available like connected to an internet for example.
		/// </summary>
		IObservable<bool> IsAvailable { get; }

		/// <summary>
		/// Starts initializing the component.
		/// </summary>
		void StartInitialization();
	}
}

using Microsoft.Win32;

namespace TelnoRen.Utilities.SystemEnvironment
{
	/// <summary>
	/// Name is a public field and can be changed after construction.
	/// </summary>
	public struct USBDeviceDescription
	{
		public string Name;
		/// <summary>
		/// Sets the basic properties of the USB Device
		/// </summary>
		/// <param name="name">Name of the device</param>
		public USBDeviceDescription(string name)
		{
			Name = name;
		}		
	}
}

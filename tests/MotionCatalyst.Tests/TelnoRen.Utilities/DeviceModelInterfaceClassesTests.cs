/*
 * Checks that DeviceModelInterfaceClasses lists a device among its network adapters when the
 * device's interface class list holds the network interface GUID.
 */
using TelnoRen.Utilities.SystemEnvironment;
using Xunit;
using static TelnoRen.Utilities.Interop.Devices.DeviceClasses;

namespace MotionCatalyst.Tests.Utilities
{
    public class DeviceModelInterfaceClassesTests
    {
        [Fact]
        public void A_device_with_the_network_interface_is_listed_as_a_network_adapter()
        {
            var adapter = new DeviceInfo("LAN", "LAN", "Net", DeviceSetupClasses.Net.Guid, "PCI\\1", new List<Guid> { DeviceInterfaceClasses.Net.Guid });

            Assert.Equal(new[] { adapter }, new DeviceModelInterfaceClasses(new[] { adapter }).NetworkAdapters);
        }
    }
}

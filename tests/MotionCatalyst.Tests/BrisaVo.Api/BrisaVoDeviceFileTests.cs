using System.Reflection;
using BrisaVo.Api;
using BrisaVo.SDK.Api;
using BrisaVo.SDK.Devices;
using Xunit;

namespace MotionCatalyst.Tests.BrisaVoApi
{
    public class BrisaVoDeviceFileTests
    {
        /// <summary>Keeps what the file hands the SDK's serializer.</summary>
        private sealed class RecordingSerializer : IBinarySerializer
        {
            public object Value { get; private set; }

            public void Serialize(Stream stream, object value) => Value = value;
        }

        [Fact]
        public void Save_serializes_the_sdk_device_the_file_loaded()
        {
            var file = new BrisaVoDeviceFile();
            var serializer = new RecordingSerializer();
            // The SDK stand-in's serializer refuses every value, so the test looks at what it is given.
            typeof(BrisaVoDeviceFile).GetField("_serializer", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(file, serializer);
            var device = file.Load(new MemoryStream(), "pad");

            file.Save(new MemoryStream(), device);

            Assert.IsAssignableFrom<IDevice>(serializer.Value);
        }
    }
}

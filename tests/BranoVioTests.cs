using BranoVio;
using Xunit;

namespace DorriRo.Tests
{
    public class BranoVioTests
    {
        [Fact]
        public void DevicesManagerListsTheDevicesTheEngineFinds()
        {
            using (var devices = new DevicesManagerNET())
            {
                Assert.Empty(devices.GetVideoDevicesName());
                devices.QueryVideoDevices();
                devices.QueryAudioDevices();
                Assert.Equal(new[] { "BranoVio Stand-in Camera" }, devices.GetVideoDevicesName());
                Assert.Equal(new[] { "BranoVio Stand-in Microphone" }, devices.GetAudioDevicesName());
            }
        }
    }
}

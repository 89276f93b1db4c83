using QuaneRen.Devices.IO;
using QuaneRen.Devices.Scales.MettlerToledo;
using Xunit;

namespace MettlerToledo.Tests
{
    public class MettlerToledoL2ScaTests
    {
        private readonly MettlerToledoL2Sca _driver = new MettlerToledoL2Sca();

        [Fact]
        public void DescribesTheDevice()
        {
            Assert.Equal("84BC2259-3F68-49f3-A660-90BCC4814F58", _driver.DeviceName);
            Assert.Equal(CultureStrings.L2SCAFriendlyName, _driver.DeviceFriendlyName);
            Assert.Equal(PortType.Com, _driver.DefaultPort.Type);
            Assert.Equal(1, _driver.DefaultPort.Number);
            Assert.True(_driver.IsPortSupported(PortType.Com));
        }

        [Fact]
        public void OpenOnAnotherPortTypeThrows()
        {
            var exception = Assert.Throws<DeviceException>(() => _driver.Open(new Port((PortType) 1, 1)));
            Assert.Equal(CultureStrings.PortTypeCorrupt, exception.Message);
        }
    }
}
